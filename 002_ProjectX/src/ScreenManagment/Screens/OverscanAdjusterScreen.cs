/*
 * Lets the user pull a 1280x720 outline inward until its edges match the visible screen area,
 * storing the chosen insets directly in GlobalShare.UserOverscanX and UserOverscanY. The
 * constructor and each accepted input call UpdateRectangle, which rebuilds the outline from those
 * shared values. Draw then outlines that rectangle, places a rotated arrow just inside each edge,
 * and shows centered help text. LoadContent must run before Draw, because it loads the arrow and
 * measures the text origins that Draw uses.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static ProjectX.GraphicUtil;
using Microsoft.Xna.Framework.Audio;

namespace ProjectX.ScreenManagment.Screens
{
    public class OverscanAdjusterScreen : MenuScreen
    {
        // Graphics
        Texture2D arrow;
        Rectangle srcarrow, rectangle;
        int originalOverscanX, originalOverscanY;
        /// <summary>
        /// Center of the arrow's source rectangle, so each rotation in Draw pivots around the
        /// middle of the arrow.
        /// </summary>
        Vector2 arrowOrigin;

        // Strings and fonts
        const string controlsAccept = "Accept";
        const string controlsCancel = "Cancel";
        const string controlsBack = "Back";
        const string controlsLine1 = "Up = Increase Vertical Size";
        const string controlsLine2 = "Down = Decrease Vertical Size";
        const string controlsLine3 = "Left = Decrease Horizontal Size";
        const string controlsLine4 = "Right = Increase Horizontal Size";
        const string instructionsLine1 = "Adjust the rectangle so the edges match your screen.";

        

        /// <summary>
        /// Each origin is half of the measured text size, so drawing at x = 640 centers the line on
        /// a 1280-wide screen.
        /// </summary>
        Vector2 instructionsLine1Origin, controlsLine1Origin, controlsLine2Origin, controlsLine3Origin, controlsLine4Origin;

        /// <summary>
        /// Constructor.
        /// </summary>
        public OverscanAdjusterScreen(bool isPopup)
            : base(Vector2.Zero)
        {
            IsPopup = isPopup;

            // Builds the rectangle from the current shared insets at construction, so the first
            // Draw has a valid outline before any input arrives.
            UpdateRectangle();

            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);
        }

        public override void LoadContent()
        {
            // Load arrow
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "overscan_arrow", out srcarrow, out arrow);
            arrowOrigin = new Vector2(srcarrow.Width / 2f, srcarrow.Height / 2f);

            Vector2 vec = this.ScreenManager.Font.MeasureString(instructionsLine1);
            instructionsLine1Origin = vec / 2f;
            vec = this.ScreenManager.Font.MeasureString(controlsLine1);
            controlsLine1Origin = vec / 2f;
            vec = this.ScreenManager.Font.MeasureString(controlsLine2);
            controlsLine2Origin = vec / 2f;
            vec = this.ScreenManager.Font.MeasureString(controlsLine3);
            controlsLine3Origin = vec / 2f;
            vec = this.ScreenManager.Font.MeasureString(controlsLine4);
            controlsLine4Origin = vec / 2f;

            originalOverscanX = GlobalShare.UserOverscanX;
            originalOverscanY = GlobalShare.UserOverscanY;

            this.PlayAcceptSound = false;
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput(InputState input)
        {
            // Uses held state rather than fresh presses, so each call changes an inset by one
            // pixel for as long as the key, stick or D-pad is held. Right lowers the horizontal
            // inset, which widens the outline: X = 10 becomes 9 and the width goes from 1260 to
            // 1262.
            if (input.CurrentKeyboardState.IsKeyDown(Keys.Right) ||
                input.CurrentGamePadState.ThumbSticks.Left.X > 0 ||
                input.CurrentGamePadState.DPad.Right == ButtonState.Pressed)
            {
                GlobalShare.UserOverscanX--;
                if (GlobalShare.UserOverscanX < 0)
                    GlobalShare.UserOverscanX = 0;
                UpdateRectangle();
            }

            if (input.CurrentKeyboardState.IsKeyDown(Keys.Left) ||
                input.CurrentGamePadState.ThumbSticks.Left.X < 0 ||
                input.CurrentGamePadState.DPad.Left == ButtonState.Pressed)
            {
                GlobalShare.UserOverscanX++;
                // Caps the horizontal inset at 45, so the outline is never narrower than 1280 - 90
                // = 1190 pixels.
                if (GlobalShare.UserOverscanX > 45)
                    GlobalShare.UserOverscanX = 45;
                UpdateRectangle();
            }

            if (input.CurrentKeyboardState.IsKeyDown(Keys.Up) ||
                input.CurrentGamePadState.ThumbSticks.Left.Y > 0 ||
                input.CurrentGamePadState.DPad.Up == ButtonState.Pressed)
            {
                GlobalShare.UserOverscanY--;
                if (GlobalShare.UserOverscanY < 0)
                    GlobalShare.UserOverscanY = 0;
                UpdateRectangle();
            }

            if (input.CurrentKeyboardState.IsKeyDown(Keys.Down) ||
                input.CurrentGamePadState.ThumbSticks.Left.Y < 0 ||
                input.CurrentGamePadState.DPad.Down == ButtonState.Pressed)
            {
                GlobalShare.UserOverscanY++;
                // Caps the vertical inset at 35, so the outline is never shorter than 720 - 70 =
                // 650 pixels.
                if (GlobalShare.UserOverscanY > 35)
                    GlobalShare.UserOverscanY = 35;
                UpdateRectangle();
            }
            base.HandleInput(input);
        }

        private void UpdateRectangle()
        {
            // Insets are applied to both opposite edges, so the outline stays centered. For
            // example, X = 20 and Y = 15 give Rectangle(20, 15, 1240, 690).
            rectangle = new Rectangle(GlobalShare.UserOverscanX, GlobalShare.UserOverscanY, 1280 - GlobalShare.UserOverscanX * 2, 720 - GlobalShare.UserOverscanY * 2);
        }

        protected override void OnCancel()
        {
            // Don't change anything, just exit the screen
            ExitScreen();
        }

        protected override void OnSelectEntry(int entryIndex)
        {
            // Not used
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            float arrowScale = 0.7f;
            Color adjusterColor = new Color(170, 170, 170);

            RectangleDrawer.Draw(spritebatch, rectangle, Color.White);

            // Each arrow's center is moved inward from its edge by half the arrow's scaled width
            // (arrowOrigin.X * 0.7), so the whole arrow sits inside the outline. A 40-pixel-wide
            // source gives a 14-pixel offset. The rotations of π/2, 0, -π/2 and -π turn the same
            // texture for the right, top, left and bottom edges.
            spritebatch.Draw(arrow, new Vector2(rectangle.Right - (arrowOrigin.X * arrowScale), rectangle.Center.Y), srcarrow, adjusterColor, MathHelper.PiOver2, arrowOrigin, arrowScale, SpriteEffects.None, 1.0f);
            spritebatch.Draw(arrow, new Vector2(rectangle.Center.X, rectangle.Y + (arrowOrigin.X * arrowScale)), srcarrow, adjusterColor, 0f, arrowOrigin, arrowScale, SpriteEffects.None, 1.0f);
            spritebatch.Draw(arrow, new Vector2(rectangle.X + (arrowOrigin.X * arrowScale), rectangle.Center.Y), srcarrow, adjusterColor, -MathHelper.PiOver2, arrowOrigin, arrowScale, SpriteEffects.None, 1.0f);
            spritebatch.Draw(arrow, new Vector2(rectangle.Center.X, rectangle.Bottom - (arrowOrigin.X * arrowScale)), srcarrow, adjusterColor, -MathHelper.Pi, arrowOrigin, arrowScale, SpriteEffects.None, 1.0f);

            // The origin is in unscaled text units, and SpriteBatch scales around it, so the text
            // stays centered at x = 640 even at 0.5 scale.
            spritebatch.DrawString(this.ScreenManager.Font, instructionsLine1, new Vector2(640f, 235f), Color.White, 0.0f, instructionsLine1Origin, .5f, SpriteEffects.None, 1);
            spritebatch.DrawString(this.ScreenManager.Font, controlsLine1, new Vector2(640f, 340f), Color.White, 0.0f, controlsLine1Origin, .5f, SpriteEffects.None, 1);
            spritebatch.DrawString(this.ScreenManager.Font, controlsLine2, new Vector2(640f, 370f), Color.White, 0.0f, controlsLine2Origin, .5f, SpriteEffects.None, 1);
            spritebatch.DrawString(this.ScreenManager.Font, controlsLine3, new Vector2(640f, 400f), Color.White, 0.0f, controlsLine3Origin, .5f, SpriteEffects.None, 1);
            spritebatch.DrawString(this.ScreenManager.Font, controlsLine4, new Vector2(640f, 430f), Color.White, 0.0f, controlsLine4Origin, .5f, SpriteEffects.None, 1);

            // Shared left anchor for the button prompt: the B button icon is drawn at x = 599 and
            // the "Back" label at x = 614.
            float buttonsLeft = 529f;

            GraphicUtil.DrawButton(spritebatch, new Vector2(buttonsLeft + 70f, 574f), Buttons.B, 0.4f);
            spritebatch.DrawString(this.ScreenManager.Font, controlsBack, new Vector2(buttonsLeft + 85f, 556f), Color.White, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);

            base.Draw(spritebatch, gameTime);
        }
    }
}
