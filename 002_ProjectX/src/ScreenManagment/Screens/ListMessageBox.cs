/*
 * Draws a modal list box over a darkened screen: a title, option rows and A/B button prompts
 * inside a black box with a grey one-pixel border. Input matches ListBox: menu up and down wrap
 * and skip DisabledIndices, select raises Accepted and cancel raises Cancelled, then the screen
 * exits. Layout comes from the viewport and the shared font rather than a caller position. The
 * title is centred horizontally and the block sits at a fixed Y of 250.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using ProjectX.ScreenManagment;


namespace ProjectX.ScreenManagment.Screens
{
    public class ListMessageBox : GameScreen
    {
        private string Title;
        private List<string> Options;
        public int Selected = 0;

        private const string usageText = "Back         Accept";
        private const float usageScale = 0.5f;
        private const float messageScale = 0.7f;

        public List<int> DisabledIndices;
        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Cancelled;

        public ListMessageBox( string title, List<string> options)
        {

            // As a popup it leaves the screens beneath it uncovered, so they keep drawing behind
            // the dimmed overlay.
            IsPopup = true;

            Title = title;
            Options = options;
            DisabledIndices = new List<int>();


            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            // A zero off-time removes the box immediately when it exits.
            TransitionOffTime = TimeSpan.FromSeconds(0);
        }

        public override void LoadContent()
        {
        }
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }
        public override void HandleInput(InputState input)
        {
            if (input.MenuDown)
            {
                // Wraps to 0 past the last option; the forward search then skips any disabled
                // index.
                Selected++;
                if (!(Selected < Options.Count))
                    Selected = 0;

                if (DisabledIndices.Contains(Selected))
                    GetNextAvailableSelection();

                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
            }
            if (input.MenuUp)
            {
                Selected--;
                if (Selected < 0)
                    Selected = Options.Count - 1;

                // Backward search tests the current index before stepping, runs at most
                // Options.Count times, and stops instead of looping when every entry is disabled.
                for (int steps = 0; steps < Options.Count && DisabledIndices.Contains(Selected); steps++)
                {
                    Selected--;
                    if (Selected < 0)
                        Selected = Options.Count - 1;
                }

                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
            }

            // Select is checked after movement, so handlers see the index chosen this frame.
            if (input.MenuSelect)
            {
                if (Accepted != null)
                    Accepted(this, EventArgs.Empty);

                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
                ExitScreen();
            }
            else if (input.MenuCancel)
            {
                if (Cancelled != null)
                    Cancelled(this, EventArgs.Empty);


                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
                ExitScreen();
            }
        }

        /// <summary>
        /// Steps forward with wraparound until Selected is not in DisabledIndices. It is used after
        /// down moves.
        /// </summary>
        public void GetNextAvailableSelection()
        {
            bool foundMatch = false;
            int steps = 0;
            // Steps first and then tests, at most Options.Count times; if every index is disabled,
            // Selected ends at its starting index.
            while (!foundMatch && steps < Options.Count)
            {
                steps++;
                Selected++;
                if (Selected > Options.Count - 1)
                    Selected = 0;

                foundMatch = !DisabledIndices.Contains(Selected);
            }
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // Dims the whole viewport to two thirds of the transition alpha; in integer
            // arithmetic, a transition alpha of 255 gives 170.
            ScreenManager.FadeBackBufferToBlack(spritebatch, (TransitionAlpha * 2) / 3);


            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            Vector2 TS = ScreenManager.Font.MeasureString(Title) * messageScale;
            // Centres the scaled title: a viewport 1280 wide and a title 400 wide give X 440, so
            // the title is drawn at 370 and the options at 405.
            Vector2 size = new Vector2((viewportSize.X - TS.X) / 2, 250);
            Vector2 textPosition = size;
            textPosition.X -= 70;

            Vector2 OptionsSize = new Vector2(500, Options.Count * (ScreenManager.Font.LineSpacing * 0.6f));
            Vector2 messageSize = ScreenManager.Font.MeasureString(usageText) * usageScale;
            Vector2 usagePosition = (viewportSize - messageSize) / 2;
            // The usage line sits 10 below the title line plus all option rows.
            usagePosition.Y = size.Y + ScreenManager.Font.LineSpacing * messageScale + OptionsSize.Y + 10;

            Vector2 optionsPosition = size;
            optionsPosition.Y += TS.Y;
            optionsPosition.X -= 35;

            Color color = new Color(255, 255, 255, (int)TransitionAlpha);



            // The box starts at X 0 with width 1820, then grows 20 percent: X becomes -182 and
            // width 2184, and the height grows by a fifth split above and below.
            Rectangle RecTop = new Rectangle(0, (int)size.Y, 1820, (int)(ScreenManager.Font.LineSpacing * messageScale + OptionsSize.Y + messageSize.Y));
            RecTop.X -= (int)(RecTop.Width * 0.1f);
            RecTop.Y -= (int)(RecTop.Height * 0.1f);
            RecTop.Width += (int)(RecTop.Width * 0.2f);
            RecTop.Height += (int)(RecTop.Height * 0.2f);

            Rectangle OutLine = new Rectangle(RecTop.X - 1, RecTop.Y-1, RecTop.Width+2, RecTop.Height+2);
      
            // The outline is drawn first and the black box over it, leaving a one-pixel grey
            // border; the Deferred batch keeps this order.
            ScreenManager.DrawRectangle(spritebatch, OutLine, new Color(80, 80, 80, (int)TransitionAlpha));
            ScreenManager.DrawRectangle(spritebatch, RecTop, new Color(0, 0, 0, (int)TransitionAlpha));

            spritebatch.DrawString(ScreenManager.Font, Title, textPosition, color, 0, Vector2.Zero, messageScale, SpriteEffects.None, 1f);


            float zoom = 0.6f;

            for (int i = 0; i < Options.Count; i++)
            {
                // Unselected rows are opaque grey regardless of the transition.
                Color c = new Color(100,100,100);

                if (i == Selected)
                {

                    // period runs from 0 to about 0.64, pulsing the selected row from
                    // GUIHighLightColor toward white.
                    float period = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1) / (float)Math.PI;
                    c = Color.Lerp(ColorScheme.GUIHighLightColor, Color.White, period);

                }
                spritebatch.DrawString(ScreenManager.Font, Options[i], optionsPosition
                    , c, 0, Vector2.Zero, zoom, SpriteEffects.None, 1f);

                    // Rows advance by half a line while text is drawn at scale 0.6.
                    optionsPosition.Y += ScreenManager.Font.LineSpacing *0.5f;

            }

            // Replaces the centred X with one aligned 30 right of the title.
            usagePosition.X = textPosition.X + 30;

            // Button icons sit at fixed offsets from the usage text: A 110 to its right, B 13 to
            // its left, both 18 lower, at scale 0.4.
            GraphicUtil.DrawButton(spritebatch, new Vector2((usagePosition.X + 110), (usagePosition.Y+18)), Buttons.A, 0.4f);
            GraphicUtil.DrawButton(spritebatch, new Vector2((usagePosition.X - 13), (usagePosition.Y + 18)), Buttons.B, 0.4f);

            // Uses the transition color, so the usage line fades in with the title.
            spritebatch.DrawString(ScreenManager.Font, usageText, usagePosition, color, 0, Vector2.Zero, usageScale, SpriteEffects.None, 1f);
        }
    }
}
