/*
 * Shows the controls picture, a short note panel and a Back prompt, with no menu entries of its
 * own, so selecting does nothing and cancelling calls ExitScreen. OptionsScreen creates it, loads
 * its content and drives its Update and Draw.
 */
namespace ProjectX.ScreenManagment.Screens
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;

    public class ViewControlsScreen : MenuScreen
    {

          
        readonly string BackString = "Back";
        static readonly Vector2 position = new Vector2(300, 500);

        Vector2 size;

        Texture2D controls;

        Rectangle srccontrols;

        SpriteFont _tre23;

        readonly string NoteString = "Note!";
        readonly string NotesString = "- Drop through some surfaces by pressing Jump while Crouching.\n- Control your route by holding diagonally up or down while moving.";

        public ViewControlsScreen(bool popup)
            : base(position)
        {

            this.TransitionOnTime = TimeSpan.FromSeconds(.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0);

            // Turns off the base accept sound, since this screen has nothing to select.
            this.PlayAcceptSound = false;

            this.IsPopup = popup;

        }

        public override void LoadContent()
        {

            // Fills both the texture and the source rectangle used in Draw to cut the controls
            // image out of it.
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "controls", out srccontrols, out controls);
            _tre23 = GlobalShare.SharedContent.Load<SpriteFont>("Fonts\\bank20");
            // ContentManager caches loaded assets, so this Spacing change is seen by any code that
            // loads the same font through SharedContent.
            _tre23.Spacing = 1;
            base.LoadContent();

        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

        }

        protected override void OnCancel()
        {

            this.ExitScreen();

        }

        protected override void OnSelectEntry(int entryIndex)
        {

        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {

            // Text and picture fade together with TransitionAlpha.
            Color col = GraphicUtil.GetAlpha(Color.White, TransitionAlpha);

            spritebatch.Draw(controls, new Vector2(250, 90), srccontrols, col);
            GraphicUtil.DrawButton(spritebatch, new Vector2(610, 594), Buttons.B, 0.4f);
            
            spritebatch.DrawString(this.ScreenManager.Font, BackString, new Vector2(625, 576), col, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);

            float factor = TransitionAlpha / 255.0f;
            // The note panels use 70 percent of the transition factor, so they stay partly
            // see-through even when fully shown.
            Color bgcol = GraphicUtil.GetAlpha(Color.Black, factor * 0.7f);
            
            // A small box behind the "Note!" heading and a wider one behind the two lines of
            // notes.
            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(135, 490, 77, 20), bgcol);
            GraphicUtil.DrawRectangle(spritebatch, new Rectangle(135, 510, 770, 45), bgcol);

            Color col2 = GraphicUtil.GetAlpha(ColorScheme.RedTeamColor, TransitionAlpha);
            spritebatch.DrawString(_tre23, NoteString, new Vector2(140, 489), col2, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);
            spritebatch.DrawString(_tre23, NotesString, new Vector2(140, 512), col, 0, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);

            base.Draw(spritebatch, gameTime);

        }

    }

}
