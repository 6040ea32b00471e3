/*
 * Draws the menu backdrop texture stretched over a fixed area, with the build version string faded
 * into the bottom-right corner. The constructor formats the version from the executing assembly.
 * LoadContent creates a private ContentManager and loads the texture through it, and UnloadContent
 * disposes that manager. Draw does nothing until the texture exists, so it is safe to call before
 * loading.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectX;
using ProjectX.ScreenManagment;
using System.Reflection;

namespace ProjectX.ScreenManagment.Screens
{
    public class BackgroundScreen : GameScreen, IDisposable
    {
        Texture2D menuBackdrop;
        Rectangle srcmenuBackdrop;
        /// <summary>
        /// The whole source texture is stretched into this fixed 1280 by 780 area whatever the
        /// texture's own size.
        /// </summary>
        Rectangle dest = new Rectangle(0,0, 1280, 780);

        string buildversion;
        float fontScale = 0.6f;
        private Vector2 pos;
        private ContentManager Manager;

        public BackgroundScreen()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.0f);
            TransitionOffTime = TimeSpan.FromSeconds(1.0f);

            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = assembly.GetName();
            Version ver = assemblyName.Version;
            buildversion = "v" + ver.Major + "." + ver.Minor + "." + ver.Build + "." + ver.Revision;
        }

        public void FindScreens()
        {
        }

        public override void LoadContent()
        {
            // A ContentManager owned by this screen lets UnloadContent release its assets by
            // disposing it. UnloadContent therefore assumes LoadContent ran first, or Manager is
            // still null.
            Manager = new ContentManager(ScreenManager.Game.Services, "Content/");
            menuBackdrop = Manager.Load<Texture2D>("Textures/Menus/menuBackdrop");
            srcmenuBackdrop = new Rectangle(0, 0, menuBackdrop.Width, menuBackdrop.Height);

            base.LoadContent();
        }
        public override void UnloadContent()
        {
            Manager.Dispose();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Ignores both received flags and always reports that another screen has focus.
            // Whether the screen is covered follows GlobalShare.InGame.
            base.Update(gameTime, true, GlobalShare.InGame);
        }
        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {

            // Until LoadContent sets the texture, neither the backdrop nor the version text is
            // drawn.
            if (menuBackdrop == null)
                return;

            
            ///Font Stuff
            Vector2 verstrlen = ScreenManager.Font.MeasureString(buildversion) * fontScale;

            ///The x and Y offset in relation to screen size measured in bottom right corner
            pos.X = (GlobalShare.NativeResolution.X - (verstrlen.X + 80) - GlobalShare.UserOverscanX);
            // The version text is offset 80 and 40 pixels in from the corner, plus the user's
            // overscan. For example, a width of 100 scaled by 0.6 gives 60, and on a 1280-wide
            // native resolution with zero overscan X is 1280 - 140 = 1140.
            pos.Y = (GlobalShare.NativeResolution.Y - (verstrlen.Y + 40) - GlobalShare.UserOverscanY);

            ///render background
            spritebatch.Draw(menuBackdrop, dest, srcmenuBackdrop, Color.White);

            ///Render version string
            spritebatch.DrawString(ScreenManager.Font, buildversion, pos, Color.White*0.7f, 0,Vector2.Zero, fontScale, SpriteEffects.None, 1.0f);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BackgroundScreen()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                }
            }
        }

    }
}
