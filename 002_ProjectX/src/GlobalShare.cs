/*
 * Holds the game's shared static state: save-file names, the native render size, the user's option
 * values and the shader values derived from them, and references to engine objects such as the
 * graphics device, content managers, screen manager and audio engine. ProjectXGame fills most of
 * these during construction, Initialize and LoadContent, and other classes such as PacketDebug
 * read them directly. A field therefore holds null or its default until the code that sets it has
 * run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Discord.Graphics;
using Discord.Collisions;
using Microsoft.Xna.Framework.Media;
using Discord;
using Microsoft.Xna.Framework.Content;
using Discord.Particles;
using System.Collections.Concurrent;
using ProjectX.ScreenManagment;
using ProjectX.Audio;
using ProjectX.Graphics;
using ProjectX.Graphics.GUI;
using ProjectX.ScreenManagment.Screens;
using EasyStorage;
using Discord.Runtime;
using Microsoft.Xna.Framework.Storage;

namespace ProjectX
{
    public static class GlobalShare
    {
        public static Rumble Rumbler { get; set; }




        public static bool IsGamepad;
        /// <summary>
        /// fileName_options inside containerName is the options file that the ProjectXGame
        /// constructor reads, one value per line.
        /// </summary>
        public static string fileName_options = "TakeArms_Options";
        public static string fileName_onlineStats = "TakeArms_OnlineStats";
        public static string fileName_offlineStats = "TakeArms_OfflineStats";
        public static string containerName = "TakeArms_Save";
        /// <summary>
        /// Size of fullscreenRenderTarget and of the windowed back buffer; every frame is drawn at
        /// this size first.
        /// </summary>
        public static Point NativeResolution = new Point(1280, 720);














        /// <summary>
        /// The User fields start from Settings defaults and are replaced by the options file when
        /// the constructor loads it.
        /// </summary>
        public static int UserVolume = 100;
        public static int UserBrightness = Settings.DefaultBrightness;
        public static int UserContrast = Settings.DefaultContrast;
        public static int UserOverscanX = Settings.DefaultOverscanX;
        public static int UserOverscanY = Settings.DefaultOverscanY;
        public static bool UserAutoHideHUD = Settings.DefaultAutoHideHUD;
        public static bool UserMusic = Settings.DefaultMusic;

        public static float ComputedVolume = 1f;
        /// <summary>
        /// Derived from UserBrightness and UserContrast in the constructor; the value 50 maps to 0
        /// brightness and 1 contrast.
        /// </summary>
        public static float ComputedBrightness = 0;
        public static float ComputedContrast = 1f;

        public static bool UserFullscreen = false;
        public static PlayerIndex ControllingPlayer;
        public static GraphicsDeviceManager GraphicsDeviceManager;
        public static GraphicsDevice GraphicsDevice;
        public static ContentManager SharedContent;
        public static ContentManager MapContent;
        public static SpriteFont DebugFont;
        public static InputState InputState;
        public static PlayerData LocalPlayer;
        public static ProjectXGame Game;
        public static Camera2DwCull Camera;
        public static CollisionEngine CollisionEngine;
        public static ProjectileManager ProjectileManager;
        public static AudioEngine2D AudioEngine;
        public static HUD HUD;
        public static Rectangle WorldBounds;
        public static Point DisplayResolution;
        public static Point DesktopResolution;
        public static World world;
        public static bool Bypass;
        public static ParticleEffectManager ParticleEffectManager1;
        public static Layers Layers;
        public static Soundtrack Soundtrack;
        public static PCSaveDevice MyPCSaveDevice;
        public static bool StorageDeviceRemoved;
        public static ThreadPoolComponent ThreadPoolComponent;

        public static ScreenManager ScreenManager;

        public static IAsyncSaveDevice SaveDevice;
        public static PlayerSaveDevice SaveDeviceComponentDONTSAVEWITHTHIS;

        public static bool InGame;

        public static StatsScreen StatScreen;
        public static RenderTarget2D fullscreenRenderTarget;


        public static bool ShowMouse;
    }
}
