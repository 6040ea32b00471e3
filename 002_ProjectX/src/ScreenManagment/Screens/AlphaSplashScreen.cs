/*
 * Shows a black full-screen warning that the build is incomplete, then replaces itself with a
 * DiscordSplashScreen. Update adds each frame's elapsed seconds to a running total. Once the total
 * reaches four seconds, Kill queues the next screen, removes this one from the ScreenManager and
 * disposes it. Draw centres three lines of text on x 640 over a black rectangle sized to the
 * native resolution.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectX;
using ProjectX.ScreenManagment;

namespace ProjectX.ScreenManagment.Screens
{
    public class AlphaSplashScreen : GameScreen, IDisposable
    {
        /// <summary>
        /// Running total in seconds, grown by every Update call and compared against TotalTime.
        /// </summary>
        private float elapsedTime = 0;
        private MainMenuScreen _mainMenuScreen = null;
        readonly float TotalTime = 4f;
        string warning = "Warning!";
        string msgLine1 = "This build is incomplete, and should not be considered representative of the final product.";
        string msgLine2 = "The following may be missing content and/or features, and may contain bugs. Please play at your own risk!";
        
        public AlphaSplashScreen()
            : base()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(1.0f);
        }

        /// <summary>
        /// If several MainMenuScreen instances are registered, the last one in the manager's order
        /// is kept; if none are, the field stays null.
        /// </summary>
        public void FindScreens()
        {
            foreach (GameScreen screen in ScreenManager.GetScreens())
                if (screen is MainMenuScreen) _mainMenuScreen = screen as MainMenuScreen;
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if(elapsedTime >= TotalTime)
                Kill();

            // Passes false instead of the received coveredByOtherScreen, so the base update is
            // never told this screen is covered.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        void Kill()
        {
                // The next splash is added before this screen is removed and disposed.
                ScreenManager.AddScreen(new DiscordSplashScreen());
                ScreenManager.RemoveScreen(this); this.Dispose();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            ///Render a box to full the screen, black background default
            
            Vector2 src1 = ScreenManager.Font.MeasureString(warning);
            Vector2 src2 = ScreenManager.Font.MeasureString(msgLine1);
            Vector2 src3 = ScreenManager.Font.MeasureString(msgLine2);

            float mWarningHalfWidth = src1.X/2;
            // The message lines are drawn at scale 0.4, so their measured width is scaled by the
            // same factor before halving. For example, a width of 1000 becomes 400, then 200,
            // which puts the line at x 440 and its middle at 640. The warning is drawn at scale 1
            // and is only halved.
            float mMessageLine1HalfWidth = src2.X*0.4f/2;
            float mMessageLine2HalfWidth = src3.X*0.4f/2;

            // The black fill is issued before the strings so the text is drawn over it.
            spritebatch.Draw(GraphicUtil.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black);
            spritebatch.DrawString(ScreenManager.Font, warning, new Vector2(640f - mWarningHalfWidth, 240), Color.White);
            spritebatch.DrawString(ScreenManager.Font, msgLine1, new Vector2(640f - mMessageLine1HalfWidth, 320), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
            spritebatch.DrawString(ScreenManager.Font, msgLine2, new Vector2(640f - mMessageLine2HalfWidth, 350), Color.White, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose, the finalizer no longer needs to run Dispose(false).
            GC.SuppressFinalize(this);
        }

        ~AlphaSplashScreen()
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
