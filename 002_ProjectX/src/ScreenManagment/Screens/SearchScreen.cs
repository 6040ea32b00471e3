/*
 * Shows a popup where the player cycles game-type and map filters and then starts a match search.
 * HandleInput moves a cursor over three menu rows, wrapping at both ends. Selecting a filter row
 * advances that filter's index. Selecting the last row raises Accepted, and cancel raises
 * Cancelled; both then close the screen. Draw dims the screen behind, frames a padded black box,
 * and draws the title, the rows with their current values, and a back hint.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment.Screens
{
    /// <summary>
    /// Popup that lets the player choose the game type and map filters
    /// before starting a match search.
    /// </summary>
    public class SearchScreen : GameScreen
    {
		const string usageText = "Back";
		const float usageScale = 0.5f;
		const float messageScale = 0.7f;
		public event EventHandler<EventArgs> Accepted;
		public event EventHandler<EventArgs> Cancelled;

		// Search options
		string Title = "Match Wizard (3 of 3)";
		/// <summary>
		/// Index into GameTypes, where 0 is "Any"; SelectedMap works the same way for Maps.
		/// </summary>
		public int SelectedGameType = 0;
		public int SelectedMap = 0;
		/// <summary>
		/// The cursor starts on row 2, so the popup opens with "Search" highlighted.
		/// </summary>
		public int SelectedIndex = 2;
		System.Collections.Generic.List<string> GameTypes = new System.Collections.Generic.List<string>() { "Any", "Deathmatch", "Team Deathmatch", "Capture The Flag" };
		System.Collections.Generic.List<string> Maps = new System.Collections.Generic.List<string>() { "Any", "Bridge", "Complex", "Rebore", "Trainyard" };
		/// <summary>
		/// HandleInput and Draw branch on positions 0, 1 and 2, so reordering these entries changes
		/// what each row does.
		/// </summary>
		System.Collections.Generic.List<string> menu = new System.Collections.Generic.List<string> { "Game: ", "Map: ", "Search" };

        public SearchScreen()
        {
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.3);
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
			// Both directions wrap: down from row 2 lands on 0, and up from row 0 lands on 2.
			if (input.MenuDown)
			{
				SelectedIndex++;
				if (SelectedIndex >= menu.Count)
					SelectedIndex = 0;
				GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
			}
			if (input.MenuUp)
			{
				SelectedIndex--;
				if (SelectedIndex < 0)
					SelectedIndex = menu.Count - 1;
				GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
			}

			// Select on a filter row cycles its value forward with wrap-around, e.g. SelectedMap 4
			// ("Trainyard") becomes 0 ("Any"). The select sound plays for every row.
			if (input.MenuSelect)
			{
				if (SelectedIndex == 0)
				{
					SelectedGameType++;
					if (SelectedGameType > GameTypes.Count - 1)
						SelectedGameType = 0;
				}
				else if (SelectedIndex == 1)
				{
					SelectedMap++;
					if (SelectedMap > Maps.Count - 1)
						SelectedMap = 0;
				}
				else if (SelectedIndex == 2)
				{
					// Accepted is raised before ExitScreen, so handlers see the chosen indexes
					// while the screen still exists.
					if (Accepted != null)
						Accepted(this, EventArgs.Empty);
					ExitScreen();
				}
				GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select);
			}
			else if (input.MenuCancel)
			{
				// Cancel is only checked when Select was not pressed in the same frame.
				if (Cancelled != null)
					Cancelled(this, EventArgs.Empty);

				GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Cancel);
				ExitScreen();
			}
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
			ScreenManager.FadeBackBufferToBlack(spritebatch, TransitionAlpha * 2 / 3);
			Viewport viewport = this.ScreenManager.GraphicsDevice.Viewport;
			Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
			Vector2 titleSize = ScreenManager.Font.MeasureString(Title) * messageScale;
			Vector2 titlePosition = new Vector2((viewportSize.X - titleSize.X) / 2, 250.0f);
			Vector2 menuSize = new Vector2(500, menu.Count * (ScreenManager.Font.LineSpacing * 0.6f));
			Vector2 usageSize = ScreenManager.Font.MeasureString(usageText) * usageScale;
			Vector2 usagePosition = (viewportSize - usageSize) / 2;
			// The hint line sits below the title's line height plus the estimated menu height.
			usagePosition.Y = titlePosition.Y + ScreenManager.Font.LineSpacing * messageScale + menuSize.Y;
			Vector2 textPosition = titlePosition;
			textPosition.Y += titleSize.Y;

			Color color = new Color(255, 255, 255) * ((float)TransitionAlpha / 255);

			// The box spans the wider of the title and the hint. The following lines pad it by 10%
			// on each side, e.g. width 200 shifts X left by 20 and becomes 240.
			Rectangle backgroundRectangle =
				new Rectangle(
					(int)Math.Min(usagePosition.X, titlePosition.X),
					(int)titlePosition.Y,
					(int)(Math.Max(usageSize.X, titleSize.X)),
					(int)(ScreenManager.Font.LineSpacing * messageScale + menuSize.Y + usageSize.Y));
			backgroundRectangle.X -= (int)(0.1f * backgroundRectangle.Width);
			backgroundRectangle.Y -= (int)(0.1f * backgroundRectangle.Height);
			backgroundRectangle.Width += (int)(0.2f * backgroundRectangle.Width);
			backgroundRectangle.Height += (int)(0.2f * backgroundRectangle.Height);

			// The grey rectangle is one pixel larger and drawn first, so the black background
			// leaves only a one-pixel grey outline.
			Rectangle borderRectangle =
				new Rectangle(
					backgroundRectangle.X - 1,
					backgroundRectangle.Y - 1,
					backgroundRectangle.Width + 2,
					backgroundRectangle.Height + 2);
			ScreenManager.DrawRectangle(spritebatch, borderRectangle,
				new Color(128, 128, 128) * ((float)TransitionAlpha / 255));
			ScreenManager.DrawRectangle(spritebatch, backgroundRectangle,
				new Color(0, 0, 0) * ((float)TransitionAlpha / 255));

			spritebatch.DrawString(ScreenManager.Font, Title, titlePosition,
				color * ((float)TransitionAlpha / 255), 0, Vector2.Zero, messageScale, SpriteEffects.None, 1);

			// Draw the menu, with the current item highlighted.
			for (int i = 0; i < menu.Count; i++)
			{
				Color menuColor = new Color(60, 60, 60);

				// The selected entry is light grey, and has an animating size.
				float gameScale = usageScale + 0.1f;
				if (i == SelectedIndex)
				{
					menuColor = new Color(217, 217, 217);

					double time = gameTime.TotalGameTime.TotalSeconds;

					// Sin plus 1 ranges 0 to 2, so the highlighted scale pulses between 0.6 and
					// 0.7.
					float pulsate = (float)Math.Sin(time * 6) + 1;
					gameScale += pulsate * 0.05f;
				}

				spritebatch.DrawString(ScreenManager.Font, menu[i], textPosition,
					menuColor, 0, Vector2.Zero, gameScale, SpriteEffects.None, 1);
				// Values are offset by a fixed distance times gameScale, so they shift with the
				// pulsing label.
				if (i == 0)
					spritebatch.DrawString(ScreenManager.Font, GameTypes[SelectedGameType], new Vector2(textPosition.X + 250 * gameScale, textPosition.Y), menuColor, 0, Vector2.Zero, gameScale, SpriteEffects.None, 1);
				else if (i == 1)
					spritebatch.DrawString(ScreenManager.Font, Maps[SelectedMap], new Vector2(textPosition.X + 190 * gameScale, textPosition.Y), menuColor, 0, Vector2.Zero, gameScale, SpriteEffects.None, 1);

				// Rows advance by half a line spacing whatever their scale, while menuSize assumes
				// 0.6 per row.
				textPosition.Y += ScreenManager.Font.LineSpacing * 0.5f;
			}

			// The button icon sits 50 pixels left of the hint and uses plain white, so it ignores
			// the transition fade.
			spritebatch.Draw(ScreenManager.Texture_B_Button, new Vector2(usagePosition.X - 50, usagePosition.Y), null, Color.White, 0f, Vector2.Zero, usageScale, SpriteEffects.None, 1);
			spritebatch.DrawString(ScreenManager.Font, usageText, usagePosition, color,
				0, Vector2.Zero, usageScale, SpriteEffects.None, 1);
        }
    }
}
