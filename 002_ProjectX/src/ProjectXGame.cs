/*
 * Starts the game and owns its frame loop. The constructor reads the options file into
 * GlobalShare, derives shader values and registers the screen manager, thread pool component and
 * rumble as components. Initialize publishes the graphics device, then after base.Initialize,
 * which runs LoadContent to size the back buffer, loads the debug font, soundtrack and GraphicUtil
 * and pushes the first splash screen. Each frame, Update drives audio and soundtrack before the
 * components, and Draw renders every component into a native-size target and scales it onto the
 * back buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.IO;
using ProjectX.Audio;
using EasyStorage;
using Microsoft.Xna.Framework.Storage;
using ProjectX.ScreenManagment;
using Discord;
using ProjectX.ScreenManagment.Screens;
using ProjectX.Graphics;
using Discord.Collisions;

namespace ProjectX
{
    public class ProjectXGame : Game
    {
        readonly GraphicsDeviceManager graphics;
        readonly ScreenManager screenManager;

        Soundtrack soundtrack;

        AudioEngine2D AudioEngine;

        public ProjectXGame()
        {
            Settings.Load();
            GlobalShare.Game = this;
            graphics = new GraphicsDeviceManager(this);
            GlobalShare.GraphicsDeviceManager = graphics;

            GlobalShare.MyPCSaveDevice = new PCSaveDevice("TakeArms");

            // Stays true unless the callback parses all six required lines, read in fixed order; a
            // seventh fullscreen line is optional, and without it UserFullscreen keeps false.
            bool loadDefaults = true;

            if (GlobalShare.MyPCSaveDevice.FileExists(GlobalShare.containerName, GlobalShare.fileName_options))
            {
                GlobalShare.MyPCSaveDevice.Load(GlobalShare.containerName, GlobalShare.fileName_options, stream =>
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        GlobalShare.UserMusic = bool.Parse(reader.ReadLine());
                        GlobalShare.UserBrightness = int.Parse(reader.ReadLine());
                        GlobalShare.UserContrast = int.Parse(reader.ReadLine());
                        GlobalShare.UserAutoHideHUD = bool.Parse(reader.ReadLine());
                        GlobalShare.UserOverscanX = int.Parse(reader.ReadLine());
                        GlobalShare.UserOverscanY = int.Parse(reader.ReadLine());
                        if (reader.Peek() > -1) GlobalShare.UserFullscreen = bool.Parse(reader.ReadLine());
                        loadDefaults = false;
                    }
                });
            }


            // UserVolume is not part of the file and is not reset here.
            if (loadDefaults)
            {
                GlobalShare.UserBrightness = Settings.DefaultBrightness;
                GlobalShare.UserContrast = Settings.DefaultContrast;
                GlobalShare.UserAutoHideHUD = Settings.DefaultAutoHideHUD;
                GlobalShare.UserMusic = Settings.DefaultMusic;
                GlobalShare.UserOverscanX = Settings.DefaultOverscanX;
                GlobalShare.UserOverscanY = Settings.DefaultOverscanY;
                GlobalShare.UserFullscreen = false;
            }

            // The shader values follow the loaded options the same way the Options screen sets them.
            GlobalShare.ComputedBrightness = .2f * (GlobalShare.UserBrightness - 50) / 50.0f;
            // Brightness 100 gives 0.2 and 0 gives -0.2; contrast 100 gives 1.5 and 0 gives 0.5.
            GlobalShare.ComputedContrast = 1f + .5f * (GlobalShare.UserContrast - 50) / 50.0f;


            Content.RootDirectory = "Content";
            GlobalShare.SharedContent = Content;

            // Added components are updated and drawn by base.Update and base.Draw; the audio
            // engine is not added, so Update drives it directly.
            screenManager = new ScreenManager(this, Content);
            GlobalShare.ScreenManager = screenManager;
            Components.Add(screenManager);

            GlobalShare.ThreadPoolComponent = new Discord.Runtime.ThreadPoolComponent(this);
            Components.Add(GlobalShare.ThreadPoolComponent);


            AudioEngine = new AudioEngine2D(this);
            GlobalShare.AudioEngine = AudioEngine;


            GlobalShare.Rumbler = new Rumble(this);
            Components.Add(GlobalShare.Rumbler);


            // The handler below acts only once SaveDeviceComponentDONTSAVEWITHTHIS has been
            // assigned elsewhere.
            StorageDevice.DeviceChanged += StorageDevice_DeviceChanged;
        }

        private void StorageDevice_DeviceChanged(object sender, EventArgs e)
        {
            if (GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS == null)
                return;

            // Make sure the device is actually ready.
            if (!GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.IsReady)
                GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceIsConnected = false;

            // Show a warning message if they removed the device they're saving games to.
            if (GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceWasConnected && !GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceIsConnected)
            {
                // The flag stays set for other code to read; nothing here clears it.
                GlobalShare.StorageDeviceRemoved = true;
                screenManager.AddScreen(new SaveDeviceRemovedScreen());
            }
        }

        protected override void LoadContent()
        {
            Console.WriteLine("Loading Content...");



            // LoadContent runs inside base.Initialize, after GlobalShare.GraphicsDevice is set, so
            // the display mode is read before the mode change below.
            GlobalShare.DesktopResolution = new Point(GlobalShare.GraphicsDevice.DisplayMode.Width, GlobalShare.GraphicsDevice.DisplayMode.Height);
            // All screens draw into this native-size target; Draw scales it onto the back buffer.
            GlobalShare.fullscreenRenderTarget = new RenderTarget2D(GraphicsDevice, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y);
            sb = new SpriteBatch(GraphicsDevice);

            Console.WriteLine("desktop resolution: "+GlobalShare.DesktopResolution.ToString());



            // Fullscreen uses a back buffer of the desktop size; windowed uses the native
            // 1280x720.
            if (GlobalShare.UserFullscreen)
            {
                GlobalShare.DisplayResolution = GlobalShare.DesktopResolution;
                graphics.IsFullScreen = true;

                graphics.PreferredBackBufferWidth = GlobalShare.DesktopResolution.X;
                graphics.PreferredBackBufferHeight = GlobalShare.DesktopResolution.Y;
            }
            else
            {
                GlobalShare.DisplayResolution = GlobalShare.NativeResolution;
                graphics.IsFullScreen = false;
                graphics.PreferredBackBufferWidth = GlobalShare.NativeResolution.X;
                graphics.PreferredBackBufferHeight = GlobalShare.NativeResolution.Y;
            }

            graphics.ApplyChanges();

            AudioEngine.LoadContent();

            base.LoadContent();
            Console.WriteLine("Loading Content Complete...");
        }

        /// <summary>
        /// soundtrack is assigned in Initialize, so this relies on Initialize having run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            soundtrack.Kill();
            base.Dispose(disposing);
        }

        protected override void Initialize()
        {
            Console.WriteLine("Initializing...");

            // Must precede base.Initialize, which calls LoadContent, since LoadContent reads
            // GlobalShare.GraphicsDevice.
            GlobalShare.GraphicsDeviceManager = graphics;
            GlobalShare.GraphicsDevice = GraphicsDevice;

            base.Initialize();

            // Loaded after base.Initialize, so LoadContent and component initialization run before
            // the font, soundtrack and GraphicUtil exist.
            GlobalShare.DebugFont = Content.Load<SpriteFont>("Fonts/diagnosticFont");

            soundtrack = new Soundtrack(Content);
            GlobalShare.Soundtrack = soundtrack;

            GraphicUtil.Load(graphics.GraphicsDevice);

            if (Settings.ShowAlphaScreen)
                screenManager.AddScreen(new AlphaSplashScreen());
            else
                screenManager.AddScreen(new DiscordSplashScreen());
            Console.WriteLine("Initialization complete!");
        }

        protected override void Update(GameTime gameTime)
        {
            AudioEngine.Update();
            soundtrack.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
        }


        SpriteBatch sb;


        protected override void Draw(GameTime gameTime)
        {
            // Every component draws into the native render target, cleared to white, instead of
            // the back buffer.
            GlobalShare.GraphicsDevice.SetRenderTarget(GlobalShare.fullscreenRenderTarget);
            base.GraphicsDevice.Clear(Color.White);

            base.Draw(gameTime);
            graphics.GraphicsDevice.SetRenderTarget(null);

            // Black shows as letterbox bars where the scaled frame does not cover the screen.
            graphics.GraphicsDevice.Clear(Color.Black);

            sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque);

            int bufLeft, bufTop, finalW, finalH;

            bufLeft = 0;
            bufTop = 0;
            finalW = GlobalShare.NativeResolution.X;
            finalH = GlobalShare.NativeResolution.Y;

            // Scales uniformly by the smaller ratio and centers; e.g. desktop 1920x1200 gives
            // ratios 1.5 and 1.667, so a 1920x1080 frame at left 0, top 60. Windowed draws the
            // target 1:1 at the origin.
            if (GlobalShare.UserFullscreen)
            {

                float xScale = GlobalShare.DesktopResolution.X / (float)GlobalShare.NativeResolution.X;
                float yScale = GlobalShare.DesktopResolution.Y / (float)GlobalShare.NativeResolution.Y;

                float totalScale = (xScale < yScale ? xScale : yScale);

                finalW = (int)(GlobalShare.NativeResolution.X * totalScale);
                finalH = (int)(GlobalShare.NativeResolution.Y * totalScale);


                bufLeft = (GlobalShare.DesktopResolution.X - finalW) / 2;
                bufTop = (GlobalShare.DesktopResolution.Y - finalH) / 2;
            }

            sb.Draw(GlobalShare.fullscreenRenderTarget, new Rectangle(bufLeft, bufTop, finalW, finalH), Color.White);
            sb.End();
        }
    }
}
