using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace ProjectX
{
    /// <summary>
    /// Points the SDL2 bindings at the SDL library MonoGame itself uses (libSDL2-2.0.so.0 beside
    /// the game or from the system), so both talk to one copy.
    /// </summary>
    static class SdlLibrary
    {
        [ModuleInitializer]
        internal static void Register()
        {
            NativeLibrary.SetDllImportResolver(typeof(SDL2.SDL).Assembly, (name, assembly, path) =>
            {
                if (name != "SDL2" || !OperatingSystem.IsLinux())
                    return IntPtr.Zero;
                return NativeLibrary.Load("libSDL2-2.0.so.0", typeof(Game).Assembly, null);
            });
        }
    }
}
