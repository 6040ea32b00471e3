/*
 * Popup shown over other screens while the gamepad is unplugged. On each input pass it checks the
 * current pad state. Once the pad reads connected, it raises Accepted, plays the menu select cue
 * and starts its fade-out. Drawing dims the screens beneath it, lays a grey-edged black band
 * across the screen, and draws a pulsing title with a white hint line under it, all faded by
 * TransitionAlpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Discord.Particles;
using Discord.Tween;
using Discord;

namespace ProjectX.ScreenManagment
{
    public class ControllerDisconnectedScreen : GameScreen
    {
        private const string message1 = "CONTROLLER DISCONNECTED!";
        private const string message2 = "Please Reconnect to Continue";
        private const float usageScale = 0.6f;

        /// <summary>
        /// Raised as soon as the pad reports connected, before the screen begins exiting; the null
        /// check lets it fire with no subscribers.
        /// </summary>
        public event EventHandler<EventArgs> Accepted;
        public ControllerDisconnectedScreen()
        {
            IsPopup = true;
            AlwaysTop = true;

            // A nonzero off time makes ExitScreen set the exiting flag and fade out through Update
            // instead of removing the screen at once.
            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        public override void LoadContent()
        {
        }

        public override void HandleInput(InputState input)
        {
            if (input.CurrentGamePadState.IsConnected)
            {
                if (Accepted != null)
                    Accepted(this, EventArgs.Empty);
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
                ExitScreen();
            }
        }


        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(spritebatch, (TransitionAlpha*2/3));
            // The sine is shifted to 0..2 and then divided by pi, so the blend factor swings
            // between 0 and about 0.64 roughly once per second; the title therefore pulses from
            // the team colour toward white but never reaches it.
            var pulsate = ((float) Math.Sin(gameTime.TotalGameTime.TotalSeconds*6) + 1)/MathHelper.Pi;
            Color k = ColorScheme.RedTeamColor;
            k.A = TransitionAlpha;
            Color redTeamColor = new Color(255, 255, 255, (int)TransitionAlpha);
            Color e = Color.Lerp(k, redTeamColor, pulsate);

            // Center the text in the viewport.
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            const float msgScale = 0.9f;
            var viewportSize = new Vector2(viewport.Width, viewport.Height);
            Vector2 textSize = ScreenManager.Font.MeasureString(message1)*msgScale;
            var mainpos = new Vector2((viewportSize.X - textSize.X)/2, 240);

            // Calculate the size of the second line and place it below the first.
            Vector2 usageSize = ScreenManager.Font.MeasureString(message2)*usageScale;
            var base1 = (viewportSize - usageSize)/2;
            base1.Y = mainpos.Y + ScreenManager.Font.LineSpacing * msgScale + 10;
            // Fade the text to alpha during transitions.
            Color usageColor = new Color(255, 255, 255, (int)TransitionAlpha);
            // Band height follows TransitionAlpha through Cubic.EaseIn with 0, 145 and 255 as the
            // other arguments. Half of the height is the offset that centres the band on ypos: a
            // height of 145 gives 72, so the band spans ypos - 72 to ypos + 73.
            int bandheight = (int) Cubic.EaseIn(TransitionAlpha, 0, 145, 255);
            int offset = (int) (bandheight/2f);
            int ypos = (int) mainpos.Y + 60;

            var pot = new Rectangle(0, ypos - offset, 1280, bandheight);
            // The grey rectangle is one pixel larger on every side than the black band drawn over
            // it, leaving a one-pixel grey border.
            ScreenManager.DrawRectangle(spritebatch, new Rectangle(0, (ypos - offset) - 1, 1280, (bandheight + 2)),
                new Color(80, 80, 80, (int)TransitionAlpha));
            GraphicUtil.DrawRectangle(spritebatch, pot, new Color(0, 0, 0));
            spritebatch.DrawString(ScreenManager.Font, message1, mainpos, e, 0, Vector2.Zero, msgScale, SpriteEffects.None,
                1);
            spritebatch.DrawString(ScreenManager.Font, message2, new Vector2(base1.X, base1.Y), usageColor, 0,
                Vector2.Zero, usageScale, SpriteEffects.None, 1);
        }

        public override void DrawAdditive(SpriteBatch screenSpriteBatch, GameTime gameTime)
        {
        }
    }
}
