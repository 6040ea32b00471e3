/*
 * A popup kept above other screens that warns that the storage device is gone and waits for
 * PauseGame, meaning Escape or gamepad Start, before raising Accepted and exiting. Draw recomputes
 * the whole layout every frame: a gray-edged black band behind a pulsing title and a white
 * explanation line.
 */
using System;
using Discord.Tween;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment
{
    public class SaveDeviceRemovedScreen : GameScreen
    {
        #region Constants

        private const float usageScale = .6f;

        #endregion

        #region Constants

        private const string message1 = "STORAGE DEVICE REMOVED!";
        private const string message2 = "Saving has been Disabled. Press Start to Continue Without Saving.";

        #endregion

        #region Events

        public event EventHandler<EventArgs> Accepted;

        #endregion

        #region Initialization

        /// <summary>
        ///     Constructor.
        /// </summary>
        public SaveDeviceRemovedScreen()
        {
            IsPopup = true;
            AlwaysTop = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        #endregion

        public override void LoadContent()
        {
        }

        /// <summary>
        ///     Responds to user input, accepting the message.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            // PauseGame is edge-triggered, so a Start or Escape already held down does not dismiss
            // this screen until it is pressed again.
            if (input.PauseGame)
            {
                if (Accepted != null)
                    Accepted(this, EventArgs.Empty);

                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);

                ExitScreen();
            }
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(spritebatch, TransitionAlpha * 2 / 3);

            // Same pulse as the menu highlight: sin(6t) + 1 divided by pi stays between 0 and
            // about 0.64, so the title swings between the team color and a partial white.
            var sineAngle = (float) Math.Sin((gameTime.TotalGameTime.TotalSeconds * 6)) + 1;
            sineAngle /= (float) Math.PI;

            var color1 = ColorScheme.RedTeamColor;
            color1.A = TransitionAlpha;

            var color2 = new Color(255, 255, 255, (int)TransitionAlpha);

            var color = Color.Lerp(color1, color2, sineAngle);

            var viewport = ScreenManager.GraphicsDevice.Viewport;
            const float scale = .9f;
            var viewportSize = new Vector2(viewport.Width, viewport.Height);

            var textSize = ScreenManager.Font.MeasureString(message1) * scale;
            var textPosition = new Vector2((viewportSize.X - textSize.X) / 2f, 240);

            var textSize2 = ScreenManager.Font.MeasureString(message2) * usageScale;
            // Only the X of this centering is kept; Y is replaced by one scaled line below the
            // title plus 10 pixels.
            var textPosition2 = (viewportSize - textSize2) / 2f;
            textPosition2.Y = textPosition.Y + ScreenManager.Font.LineSpacing * scale + 10;

            var color3 = new Color(255, 255, 255, (int)TransitionAlpha);

            // Band height comes from Cubic.EaseIn on TransitionAlpha; subtracting half of it
            // centers the band on boxPosY, 60 pixels below the title's top.
            var alpha = (int) Cubic.EaseIn(TransitionAlpha,
                0, 145,
                255f);

            var halfAlpha = (int) (alpha / 2f);

            var boxPosY = (int) textPosition.Y + 60;
            var boxRect = new Rectangle(0,
                boxPosY - halfAlpha, GlobalShare.NativeResolution.X, alpha);

            // Drawn first and two pixels taller, so a one-pixel gray edge stays visible above and
            // below the black band.
            ScreenManager.DrawRectangle(spritebatch, new Rectangle(0, boxPosY - halfAlpha - 1, GlobalShare.NativeResolution.X, alpha + 2), new Color(80, 80, 80, (int)TransitionAlpha));
            GraphicUtil.DrawRectangle(spritebatch, boxRect, new Color(0, 0, 0));

            spritebatch.DrawString(ScreenManager.Font, message1, textPosition, color, 0, Vector2.Zero, scale, SpriteEffects.None, 1);
            spritebatch.DrawString(ScreenManager.Font, message2, new Vector2(textPosition2.X, textPosition2.Y), color3, 0, Vector2.Zero, usageScale, SpriteEffects.None, 1);
        }

        public override void DrawAdditive(SpriteBatch screenSpriteBatch, GameTime gameTime)
        {
        }
    }
}
