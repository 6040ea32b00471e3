/*
 * Shows a black screen with the studio name centred on it and faded in and out by the screen
 * transition. Update adds up game time, and once three seconds have passed it adds the next
 * screens and takes this one off the manager. Draw only reads the measured text size and
 * TransitionAlpha, so this screen keeps no drawing state of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment.Screens
{
    /// <summary>
    /// The studio splash shown at boot. After TotalTime it puts up the title backdrop and the
    /// save warning, which hands over to "Press Start", then removes itself.
    /// </summary>
    public class DiscordSplashScreen : GameScreen, IDisposable
    {
        /// <summary>
        /// Seconds of game time summed over the updates and compared with TotalTime.
        /// </summary>
        private float elapsedTime = 0;
        readonly float TotalTime = 3f;
        readonly string studio = "Discord";

        public DiscordSplashScreen()
            : base()
        {
            // These half-second fades drive TransitionAlpha, which Draw uses as the text's alpha.
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Game time rather than wall time, so at 1/60 s per update the 3-second wait ends on
            // update 180.
            elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsedTime >= TotalTime)
                Kill();
            // Passing false means the base update is never told this screen is covered, even after
            // the next screens are added.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        void Kill()
        {
            ScreenManager.AddScreen(new BackgroundScreen());
            ScreenManager.AddScreen(new SaveWarningScreen());
            // Dispose here only suppresses finalization.
            ScreenManager.RemoveScreen(this); this.Dispose();
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // Half the measured size is used as the origin, so the text is centred on the fixed
            // point (640, 360).
            Vector2 size = ScreenManager.Font.MeasureString(studio);
            // The one-pixel texture stretched over the native resolution and tinted black fills
            // the backdrop.
            spritebatch.Draw(GraphicUtil.WhitePixel, new Rectangle(0, 0, GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y), Color.Black);
            spritebatch.DrawString(ScreenManager.Font, studio, new Vector2(640f, 360f), new Color(255, 255, 255, (int)TransitionAlpha),
                0, size / 2, 1, SpriteEffects.None, 0);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
