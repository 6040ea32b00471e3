/*
 * A popup that shows a message over a darkened background with Cancel and Accept prompts,
 * answering either to keyboard or gamepad actions or to mouse clicks on the prompt labels.
 * LoadContent centers the message and computes usageY, the row shared by HandleInput's hit boxes
 * and Draw's labels. Cancel and Accept raise their event, play a sound and exit the screen. With
 * pauseMenu set, only gamepad A accepts and other select presses cancel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectX.ScreenManagment
{
    public class MessageBoxScreen : GameScreen
    {
        #region Fields

        private readonly string message;
        private Vector2 textPosition;
        private float usageY;

        /// <summary>
        /// Draw fills this with ScreenManager.Font on first use when it is left null.
        /// </summary>
        public SpriteFont Font;
        private readonly bool pauseMenu;

        public float textScale = 0.7f;

        public bool AutoPosition = false;

        private bool overCancel;
        private bool overAccept;

        private const string usageText = "Cancel        Accept";

        private const string usageCancel = "Cancel";
        private const string usageAccept = "Accept";

        private const float usageScale = .5f;

        #endregion

        #region Events

        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Cancelled;

        #endregion

        #region Initialization

        /// <summary>
        ///     Constructor automatically includes the standard "A=ok, B=cancel"
        ///     usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message)
        {
            this.message = message;
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.25);
            TransitionOffTime = TimeSpan.FromSeconds(0.25);
        }

        public MessageBoxScreen(string message, bool pauseMenu)
            : this(message)
        {
            this.pauseMenu = pauseMenu;
        }

        #endregion

        /// <summary>
        ///     Measures the message and positions the text and the usage prompt.
        /// </summary>
        public override void LoadContent()
        {
            var textSize = ScreenManager.Font.MeasureString(message) * textScale;

            // Counts line breaks for the prompt offset: numLines starts at 1 and grows once for
            // each "\r\n" found after the first one, so "a\r\nb\r\nc" gives 2, and a break at
            // index 0 stops the scan.
            var lines = message.IndexOf("\r\n");
            var numLines = 1;
            while (lines > 0)
            {
                lines = message.IndexOf("\r\n", lines + 1);
                if (lines > 0) numLines++;
            }

            textPosition = new Vector2((GlobalShare.NativeResolution.X - textSize.X) / 2f, 250);
            // With a scaled text height of 60 and numLines 1, the prompt row lands at 250 + 30 +
            // 20 = 300.
            usageY = textPosition.Y + numLines * textSize.Y / 2 + 20;
        }

        /// <summary>
        ///     Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            var mousePosition = new Vector2(input.CurrentMouseState.X, input.CurrentMouseState.Y);

            if (GlobalShare.Game.IsActive)
            {
                var cancelSize = ScreenManager.Font.MeasureString(usageCancel) * usageScale;
                var okSize = ScreenManager.Font.MeasureString(usageAccept) * usageScale;

                // The boxes start at 543 and 678, the same X + 15 and X + 150 that Draw uses for
                // the labels, so moving the labels requires moving these too.
                var usageCancelRect = new Rectangle(543, (int) usageY, (int) cancelSize.X, (int) cancelSize.Y);
                var usageAcceptRect = new Rectangle(678, (int) usageY, (int) okSize.X, (int) okSize.Y);

                // Bounds are strict, and the move sound plays only on the update the cursor enters
                // a label, not while it stays there.
                if (mousePosition.X > usageCancelRect.X && mousePosition.X < usageCancelRect.Right &&
                    mousePosition.Y > usageCancelRect.Y && mousePosition.Y < usageCancelRect.Bottom)
                {
                    if (!overCancel) GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                    overCancel = true;
                }
                else
                    overCancel = false;

                if (mousePosition.X > usageAcceptRect.X && mousePosition.X < usageAcceptRect.Right &&
                    mousePosition.Y > usageAcceptRect.Y && mousePosition.Y < usageAcceptRect.Bottom)
                {
                    if (!overAccept) GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                    overAccept = true;
                }
                else
                    overAccept = false;

                // A fresh left click acts on the hover flags from this update; the keyboard and
                // gamepad checks below still run afterward.
                if (input.LastMouseState.LeftButton == ButtonState.Released &&
                    input.CurrentMouseState.LeftButton == ButtonState.Pressed)
                {
                    if (overCancel) Cancel();
                    if (overAccept) Accept();
                }
            }

            // In pause mode, MenuSelect from Start, Space or Enter comes with A released and falls
            // through to the cancel branch, so only A accepts.
            if (input.MenuSelect &&
                (!pauseMenu || input.CurrentGamePadState.Buttons.A == ButtonState.Pressed))
            {
                Accept();
            }

            else if (input.MenuCancel ||
                     (input.MenuSelect &&
                      pauseMenu &&
                      input.CurrentGamePadState.Buttons.A == ButtonState.Released))
            {
                Cancel();
            }
        }

        /// <summary>
        ///     Event handler for when the user cancels.
        /// </summary>
        public void Cancel()
        {
            // The event is raised before the sound and ExitScreen, so subscribers run before
            // ExitScreen is called.
            if (Cancelled != null)
                Cancelled(this, EventArgs.Empty);

            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);

            ExitScreen();
        }

        public void Accept()
        {
            if (Accepted != null)
                Accepted(this, EventArgs.Empty);

            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);

            ExitScreen();
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            if (Font == null)
                Font = ScreenManager.Font;

            ScreenManager.FadeBackBufferToBlack(spritebatch, TransitionAlpha * 2 / 3);

            var color = new Color(255, 255, 255, (int)TransitionAlpha);

            // The band height comes from Cubic.EaseIn with TransitionAlpha as its first argument
            // and 145 + 25 as its third, and subtracting half of it keeps the band centered on
            // boxPosY as it grows.
            var alpha = (int) Discord.Tween.Cubic.EaseIn(TransitionAlpha,
                0, 145 + 25f,
                255f);

            var halfAlpha = (int) (alpha / 2f);

            var boxPosY = (int) textPosition.Y + 55;
            var boxRect = new Rectangle(0,
                boxPosY - halfAlpha, GlobalShare.NativeResolution.X, alpha);

            GraphicUtil.DrawRectangle(spritebatch, boxRect, new Color(0, 0, 0));

            spritebatch.DrawString(Font, message, textPosition, color, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 1);

            var X = 528f;

            // Button glyphs sit 15 pixels left of their labels and 18 pixels lower.
            GraphicUtil.DrawButton(spritebatch, new Vector2(X, usageY + 18), Buttons.B, .4f, color);
            GraphicUtil.DrawButton(spritebatch, new Vector2(X + 135, usageY + 18), Buttons.A, .4f, color);

            // A hovered label turns red; the color is rebuilt for each label so the two do not
            // share a highlight.
            if(overCancel)
                color = new Color(255, 0, 0, (int) TransitionAlpha);
            else
                color = new Color(255, 255, 255, (int) TransitionAlpha);

            spritebatch.DrawString(Font, usageCancel, new Vector2(X + 15, usageY), color, 0.0f, Vector2.Zero, usageScale, SpriteEffects.None, 1);

            if (overAccept)
                color = new Color(255, 0, 0, (int) TransitionAlpha);
            else
                color = new Color(255, 255, 255, (int) TransitionAlpha);

            spritebatch.DrawString(Font, usageAccept, new Vector2(X + 150, usageY), color, 0.0f, Vector2.Zero, usageScale, SpriteEffects.None, 1);
        }

        public override void DrawAdditive(SpriteBatch screenSpriteBatch, GameTime gameTime)
        {
        }
    }
}
