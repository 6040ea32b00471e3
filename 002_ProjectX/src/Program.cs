/*
 * Entry point that first hooks a crash-log writer, then sets two graphics environment flags, loads
 * optional controller mappings from beside the executable, and runs the game until it exits.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime;
using SDL2;

namespace ProjectX
{
    static class Program
    {
        static void Main(string[] args){

          //Let us make a crash log
          AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

          // Both variables are set before ProjectXGame is constructed or run.
          Environment.SetEnvironmentVariable("FNA_GRAPHICS_ENABLE_HIGHDPI", "1");
          Environment.SetEnvironmentVariable("FNA3D_DISABLE_LATESWAPTEAR", "1");

                // Run the game.
                using (var game = new ProjectXGame()){
                    // Any failure locating or loading the mapping file is swallowed, so the game
                    // still runs.
                    try{
                        var cdPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/gamecontrollerdb.txt";
                        if (File.Exists(cdPath))
                            SDL.SDL_GameControllerAddMappingsFromFile(cdPath);
                    }
                    catch { }
                    game.Run();
                }

        }

        /// <summary>
        /// Writes the exception text to crashlog.txt, replacing any earlier log; exception objects
        /// that are not Exception are ignored.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e){
          var error = e.ExceptionObject as Exception;
          if (error != null)
            File.WriteAllText(Discord.Utility.GetDirectory() + "/crashlog.txt", error.ToString());
        }

    }
}
