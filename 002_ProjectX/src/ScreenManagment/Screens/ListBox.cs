/*
 * Shows a popup list of strings at a caller-given Position. Menu up and down move the selection,
 * wrapping at both ends and skipping indices in DisabledIndices. Select raises Accepted and cancel
 * raises Cancelled before the screen exits, so handlers read Selected to learn the choice. Drawing
 * shows the title, a background sprite and the options, with a pulsing highlight on the selected
 * row. Everything is faded by Alpha, which starts at 0 and must be raised by the caller for the
 * list to appear.
 */
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using ProjectX.ScreenManagment;


namespace ProjectX.ScreenManagment.Screens
{
    public class ListBox : GameScreen
    {
        private string Title;
        private List<string> Options;
        public int Selected = 0;
        public float Alpha = 0;
        public Vector2 Position = Vector2.Zero;

        private const string usageText = "Back         Accept";
        private const float usageScale = 0.5f;
        private const float messageScale = 0.7f;
        private Sprite backImage;

        public List<int> DisabledIndices;
        public event EventHandler<EventArgs> Accepted;
        public event EventHandler<EventArgs> Cancelled;

        public ListBox(string title, List<string> options, Vector2 position)
        {

            // As a popup it does not mark the screens beneath it as covered, so they keep updating
            // and drawing behind it.
            IsPopup = true;

            
            Position = position;
            Title = title;
            Options = options;
            DisabledIndices = new List<int>();

            // The background sprite is loaded here because LoadContent does nothing.
            backImage = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "listbox");


            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            // A zero off-time lets the box vanish at once when it exits.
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
                // Wraps past the end: with three options, Selected 2 becomes 0, and if 0 is
                // disabled the forward search moves on to 1.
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

                if (DisabledIndices.Contains(Selected))
                    GetPreviousAvailableSelection();

                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
            }

            // Checked after movement, so a move and a select in the same frame accept the new
            // index.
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
            // Capping at Options.Count steps ends the loop when every entry is disabled, leaving
            // Selected back at its start. The method always moves at least once, so it suits only
            // a current index that is disabled.
            while (!foundMatch && steps < Options.Count)
            {
                steps++;
                Selected++;
                if (Selected > Options.Count - 1)
                    Selected = 0;

                foundMatch = !DisabledIndices.Contains(Selected);
            }
        }

        private void GetPreviousAvailableSelection()
        {
            // Unlike the forward search, this tests the current index first, so an enabled
            // selection is left unchanged.
            for (int steps = 0; steps < Options.Count && DisabledIndices.Contains(Selected); steps++)
            {
                Selected--;
                if (Selected < 0)
                    Selected = Options.Count - 1;
            }
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            // Title size at scale 0.7; its height places the first option row directly beneath the
            // title.
            Vector2 TS = ScreenManager.Font.MeasureString(Title) * messageScale;
            Vector2 size = new Vector2(Position.X, Position.Y);
            Vector2 textPosition = size;
            // The title starts 70 left of Position and the options 35 left, while the background
            // sprite goes 50 left.
            textPosition.X -= 70;

            Vector2 OptionsSize = new Vector2(500, Options.Count * (ScreenManager.Font.LineSpacing * 0.6f));
            Vector2 messageSize = ScreenManager.Font.MeasureString(usageText) * usageScale;
            Vector2 usagePosition = Position + messageSize;
            usagePosition.Y = size.Y + ScreenManager.Font.LineSpacing * messageScale + OptionsSize.Y + 10;

            Vector2 optionsPosition = size;
            optionsPosition.Y += TS.Y;
            optionsPosition.X -= 35;

            // Under non-premultiplied blending this alpha sets opacity: Alpha 1 with
            // TransitionAlpha 255 gives opaque white, and Alpha 0 hides the title and background.
            Color color = new Color(255, 255, 255, (int)(TransitionAlpha * Alpha));



            Rectangle RecTop = new Rectangle(0, (int)size.Y, 1820, (int)(ScreenManager.Font.LineSpacing * messageScale + OptionsSize.Y + messageSize.Y));
            RecTop.X -= (int)(RecTop.Width * 0.1f);
            RecTop.Y -= (int)(RecTop.Height * 0.1f);
            RecTop.Width += (int)(RecTop.Width * 0.2f);
            RecTop.Height += (int)(RecTop.Height * 0.2f);

            Rectangle OutLine = new Rectangle(RecTop.X - 1, RecTop.Y - 1, RecTop.Width + 2, RecTop.Height + 2);

            spritebatch.DrawString(ScreenManager.Font, Title, textPosition, color, 0, Vector2.Zero, messageScale, SpriteEffects.None, 1f);


            float zoom = 0.6f;

            // A zero origin makes the draw point the sprite's top-left corner, aligned with the
            // first option row.
            backImage.Origin = Vector2.Zero;
            backImage.Draw(spritebatch,new Vector2(textPosition.X + 20, optionsPosition.Y),color,0f);

            for (int i = 0; i < Options.Count; i++)
            {
                // Unselected rows fade with Alpha only, not with the screen transition.
                Color c = new Color(100, 100, 100, (int)(Alpha * 255));

                if (i == Selected)
                {

                    // period runs from 0 to about 0.64, so the selected row swings from
                    // GUIHighLightColor to about 64 percent of the way toward white, with alpha
                    // Alpha.
                    float period = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6) + 1) / (float)Math.PI;
                    c = Color.Lerp(ColorScheme.GUIHighLightColor, new Color(1f, 1f, 1f, Alpha), period);

                }
                spritebatch.DrawString(ScreenManager.Font, Options[i], optionsPosition
                    , c, 0, Vector2.Zero, zoom, SpriteEffects.None, 1f);

                // Rows advance by half a line while text is drawn at scale 0.6, so rows sit
                // slightly closer than their drawn height.
                optionsPosition.Y += ScreenManager.Font.LineSpacing * 0.5f;

            }

            usagePosition.X = textPosition.X + 30;
        }
    }
}
