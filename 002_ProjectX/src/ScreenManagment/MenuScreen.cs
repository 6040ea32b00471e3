/*
 * Base for menus built from a list of text entries, drawn top-down from menuPosition with one
 * scaled line per entry. HandleInput lets the mouse, keyboard and gamepad move selectedEntry, and
 * hands the chosen index to OnSelectEntry or calls OnCancel in the derived class.
 * GetIndexMouseOver uses the same row spacing as Draw, so the clickable areas line up with the
 * text. Locked freezes the selection: it stops navigation and hover changes, dims the entries, and
 * is cleared by a cancel press instead of leaving the menu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectX.ScreenManagment
{
    public abstract class MenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        ///     Gets the list of menu entries, so derived classes can add
        ///     or change the menu contents.
        /// </summary>
        protected IList<string> MenuEntries
        {
            get { return menuEntries; }
        }

        /// <summary>
        /// Index into menuEntries; navigation wraps it within 0 to Count - 1, and Draw highlights
        /// it only while the screen is active.
        /// </summary>
        public int selectedEntry;
        public float Scale = .9f;
        private readonly List<string> menuEntries = new List<string>();
        public Vector2 menuPosition;
        public bool RightAlign;

        internal bool PlayAcceptSound = true;
        internal bool UseAltAcceptSound = false;

        /// <summary>
        /// Mouse position recorded on the last keyboard or gamepad move, so a cursor that has not
        /// moved since then cannot pull the selection back.
        /// </summary>
        private Vector2 lastItemChangeMousePos;
        public bool Locked = false;

        #endregion

        #region Initialization

        /// <summary>
        ///     Constructor.
        /// </summary>
        protected MenuScreen(Vector2 menuPosition)
        {
            this.menuPosition = menuPosition;
            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(1.0);
        }

        #endregion

        /// <summary>
        ///     Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Each entry's hit box starts at menuPosition.X, is as wide and tall as the scaled text,
        /// and its top sits half an unscaled line above the entry's row. With LineSpacing 40 and
        /// Scale 0.9, entry 2's box starts 72 - 20 = 52 pixels below menuPosition.Y. Bounds are
        /// inclusive and the first match wins; -1 means no entry is under the cursor.
        /// </summary>
        private int GetIndexMouseOver(InputState input)
        {
            var mousePosition = new Vector2(input.CurrentMouseState.X, input.CurrentMouseState.Y);
            var padding = ScreenManager.Font.LineSpacing / 2;
            for (var i = 0; i < menuEntries.Count; i++)
            {
                var strSize = ScreenManager.Font.MeasureString(menuEntries[i]) * Scale;
                var rect = new Rectangle((int) menuPosition.X, (int) menuPosition.Y + (int) (i * (ScreenManager.Font.LineSpacing * Scale) - padding),
                    (int) strSize.X, (int) strSize.Y);
                if (mousePosition.X >= rect.X && mousePosition.X <= rect.Right && 
                    mousePosition.Y >= rect.Y && mousePosition.Y <= rect.Bottom)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        ///     Responds to user input, changing the selected entry and accepting
        ///     or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            var mousePosition = new Vector2(input.CurrentMouseState.X, input.CurrentMouseState.Y);
            var indexMouseOver = GetIndexMouseOver(input);
            var mouseOverSelection = false;

            // Hover only counts while the game window is active.
            if (indexMouseOver > -1 && GlobalShare.Game.IsActive)
            {
                mouseOverSelection = true;
                if (indexMouseOver != selectedEntry && !Locked)
                {
                    if (lastItemChangeMousePos != mousePosition)
                    {
                        selectedEntry = indexMouseOver;
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                    }
                }
            }

            // A fresh left click over any entry selects selectedEntry and returns, so no keyboard
            // or gamepad action is handled in the same update; while Locked the hover did not
            // change selectedEntry, so the click chooses the entry that was already selected.
            if (mouseOverSelection && input.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                input.LastMouseState.LeftButton == ButtonState.Released)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
                OnSelectEntry(selectedEntry);
                return;
            }

            if (input.MenuUp && !Locked)
            {
                --selectedEntry;

                // Wraps from the first entry to the last.
                if (selectedEntry < 0) 
                    selectedEntry = menuEntries.Count - 1;

                lastItemChangeMousePos = mousePosition;

                // The move sound is skipped for single-entry menus, where wrapping leaves the
                // selection unchanged.
                if(MenuEntries.Count > 1)
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
            }

            if (input.MenuDown && !Locked)
            {
                ++selectedEntry;
                if (selectedEntry >= menuEntries.Count) 
                    selectedEntry = 0;
                lastItemChangeMousePos = mousePosition;

                if (MenuEntries.Count > 1)
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
            }

            // Select is checked before cancel, so an update reporting both only selects.
            if (input.MenuSelect)
            {
                if (PlayAcceptSound)
                {
                    if (!UseAltAcceptSound)
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
                    else
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                }
                OnSelectEntry(selectedEntry);
            }
            else if (input.MenuCancel)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
                // While Locked, cancel releases the lock and keeps the menu open; the cancel sound
                // plays either way.
                if (!Locked)
                {
                    OnCancel();
                }
                else
                {
                    Locked = false;
                }
            }
        }

        /// <summary>
        ///     Handler for when the user has chosen a menu entry.
        /// </summary>
        protected abstract void OnSelectEntry(int entryIndex);


        /// <summary>
        ///     Handler for when the user has cancelled the menu.
        /// </summary>
        protected abstract void OnCancel();

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            var viewport = ScreenManager.GraphicsDevice.Viewport;
            var viewportSize = new Vector2(viewport.Width, viewport.Height);

            var pos = menuPosition;
     
            for (var i = 0; i < menuEntries.Count; i++)
            {
                var color = new Color(0.6f, 0.6f, 0.6f, TransitionAlpha/255f);

                if (Locked)
                    color = new Color(0.6f, 0.6f, 0.6f, TransitionAlpha/255f*.2f);

                var scale = Scale;

                if (IsActive && (i == selectedEntry))
                {
                    var time = gameTime.TotalGameTime.TotalSeconds;

                    // sin(6t) + 1 ranges 0 to 2, and dividing by pi gives roughly 0 to 0.64, so
                    // the highlight pulses between the red-orange and a partial blend toward white
                    // without reaching pure white.
                    var sineAngle = (float)Math.Sin((time * 6)) + 1;
                    sineAngle /= (float)Math.PI;

                    if (Locked)
                        color = new Color(240, 65, 39, (int)TransitionAlpha);
                    else
                        color = Color.Lerp(new Color(240, 65, 39, (int)TransitionAlpha), Color.White, sineAngle);
                }

                // An origin of half a line shifts each row upward so it sits roughly centered on
                // pos.Y.
                var origin = new Vector2(0, ScreenManager.Font.LineSpacing / 2);
                var textSize = ScreenManager.Font.MeasureString(menuEntries[i]);

                spritebatch.DrawString(ScreenManager.Font, menuEntries[i], pos, color, 0, origin, scale, SpriteEffects.None, 0);

                // Advances by the same scaled line height the hit test uses for entry i.
                pos.Y += ScreenManager.Font.LineSpacing*Scale;
            }
        }
    }
}
