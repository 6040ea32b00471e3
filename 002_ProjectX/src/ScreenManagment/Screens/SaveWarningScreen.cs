/*
 * Shows a timed save warning: a pulsing red "Warning!" heading, a white message and a bobbing save
 * icon over its shadow. Update adds up elapsed seconds and closes the screen after four seconds.
 * After 1.2 seconds, HandleInput also lets the player skip it with A or Start on any of four
 * gamepads, or with Space or Enter. Both paths go through Kill, which opens ChooseIndexScreen and
 * exits this screen exactly once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace ProjectX.ScreenManagment.Screens
{
    public class SaveWarningScreen : GameScreen, IDisposable
    {
        /// <summary>
        /// Seconds summed from Update calls since the screen was created; HandleInput also reads it
        /// to gate skipping.
        /// </summary>
        private float elapsedTime;
        private MainMenuScreen _mainMenuScreen;
        private readonly float TotalTime = 4f;
        private string warning = "Warning!";
        private string warningMsg = "Please do not turn off the console while the saving symbol \nis visible. Disregard may result in data loss or corruption.";
        /// <summary>
        /// Set by the first Kill call so later calls do nothing.
        /// </summary>
        private bool killed = false;

        public SaveWarningScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.8);
            TransitionOffTime = TimeSpan.FromSeconds(0.4);
        }

        public void FindScreens()
        {
            foreach (var screen in ScreenManager.GetScreens())
            {
                if (screen is MainMenuScreen) this._mainMenuScreen = screen as MainMenuScreen;
            }
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (this.elapsedTime >= TotalTime) this.Kill();
            // Passes false for coveredByOtherScreen whatever the caller says.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void HandleInput(InputState input)
        {
            // Input is ignored for the first 1.2 seconds, so the warning stays up at least that
            // long.
            if (this.elapsedTime > 1.2f)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Gamepads are polled directly rather than through InputState. The button
                    // check is a held state, so one press fires on many frames; the killed flag
                    // absorbs the repeats.
                    GamePadState state = GamePad.GetState((PlayerIndex)i);
                    if (state.Buttons.A == ButtonState.Pressed || state.Buttons.Start == ButtonState.Pressed) this.Kill();
                }
                if (input.CurrentKeyboardState.IsKeyDown(Keys.Space) || input.CurrentKeyboardState.IsKeyDown(Keys.Enter)) this.Kill();
            }
            base.HandleInput(input);
        }

        private void Kill()
        {
            // Update and HandleInput can both call Kill, in the same frame or later ones during
            // the exit transition; without this guard each call would add another
            // ChooseIndexScreen.
            if (!killed)
            {
                killed = true;
                // The next screen is queued before this one starts exiting.
                ScreenManager.AddScreen(new ChooseIndexScreen());
                ExitScreen();
            }
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // ticker runs from 0 to 2/π ≈ 0.637, so the icon bobs down by up to about 6.4 pixels
            // and the shadow scale ranges from 0.65 to about 0.714.
            float ticker = ((float)System.Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1) / (float)System.Math.PI;
            float y = 310f;
            float wosy = y + (ticker * 10f);
            float x = 350f;
            float wolo = 0.65f + (ticker * 0.1f);

            Color textColor = ColorScheme.RedTeamColor;
            textColor.A = TransitionAlpha;
            Color textColorFade = new Color(0, 0, 0, (int)TransitionAlpha);
            // At the peak of ticker, the heading is blended about 64% toward transparent black.
            Color finalTextColor = Color.Lerp(textColor, textColorFade, 1 * ticker);

            Color msgColor = new Color(255, 255, 255, (int)TransitionAlpha);

            // The heading is centred on x = 490 and measured at scale 1.
            spritebatch.DrawString(
                ScreenManager.Font,
                warning,
                new Vector2(980f / 2 - (ScreenManager.Font.MeasureString(warning).X / 2), y - 80f),
                finalTextColor,
                0,
                new Vector2(0f, 0f), 1.0f,
                SpriteEffects.None,
                0f);

            // The message's width is measured at the 0.45 draw scale so that it is centred on x =
            // 700.
            spritebatch.DrawString(
                ScreenManager.Font,
                warningMsg,
                new Vector2(1400f / 2 - ((ScreenManager.Font.MeasureString(warningMsg) * 0.45f).X / 2), y - 14f),
                msgColor,
                0, 
                new Vector2(0f, 0f), 0.45f,
                SpriteEffects.None,
                0f);

            spritebatch.Draw(
                ScreenManager.SaveIcon,
                new Vector2(x, wosy),
                null,
                msgColor,
                0f,
                new Vector2(ScreenManager.SaveIcon.Width / 2, ScreenManager.SaveIcon.Height / 2),
                0.7f,
                SpriteEffects.None,
                0f);

            // The shadow stays at y = 350 while the icon above it moves, and only its scale
            // pulses.
            spritebatch.Draw(
                ScreenManager.SaveIconShadow,
                new Vector2(x, y + 40),
                null,
                msgColor,
                0f,
                new Vector2(ScreenManager.SaveIconShadow.Width / 2, ScreenManager.SaveIconShadow.Height / 2),
                wolo,
                SpriteEffects.None,
                0f);
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~SaveWarningScreen()
        {
            // The finalizer path passes false, so the disposing-only block is skipped.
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
        #endregion
    }
}
