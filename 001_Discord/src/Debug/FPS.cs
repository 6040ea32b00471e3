/*
 * Shows frames per second as a small dark label at (350,25), scaled to 0.4. It counts Draw calls,
 * so it measures rendered frames rather than updates. LoadContent must have run before Draw,
 * because it creates the font and the component's own SpriteBatch.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Debug {

	public class FPS : DrawableGameComponent {
		private readonly Game _game;
		private readonly Vector2 position;
		private readonly StringBuilder FPSDisplay = new StringBuilder();
		private int _frameCounter;
		private int _frameRate;
		private TimeSpan _elapsedTime = TimeSpan.Zero;
		private SpriteBatch _spritebatch;
		private SpriteFont font;
		private string fpsEnd = " FPS";
		private Color color = new Color(30, 30, 30);

		public FPS(Game game) : base(game) {
			_game = game;
			position = new Vector2(350, 25);
		}

		protected override void LoadContent() {
			font = _game.Content.Load<SpriteFont>("Fonts/MenuFont1");
			_spritebatch = new SpriteBatch(_game.GraphicsDevice);
		}

		public override void Update(GameTime gameTime) {
		}

		public override void Draw(GameTime gameTime) {
			_elapsedTime += gameTime.ElapsedGameTime;

			// Subtracting one second keeps the remainder, so the window stays aligned. The shown
			// value is the previous second's count and reads 0 during the first second.
			if (_elapsedTime >= TimeSpan.FromSeconds(1)) {
				_elapsedTime -= TimeSpan.FromSeconds(1);
				_frameRate = _frameCounter;
				_frameCounter = 0;
			}

			_frameCounter++;
			// Reuses one StringBuilder by clearing it and filling it with the number and the
			// suffix each frame.
			FPSDisplay.Remove(0, FPSDisplay.Length);
			Utility.AppendWithoutGarbage(FPSDisplay, _frameRate);
			FPSDisplay.Append(fpsEnd);

			_spritebatch.Begin();
			_spritebatch.DrawString(font, FPSDisplay, position, color, 0, Vector2.Zero, 0.4f, SpriteEffects.None, 0.1f);
			_spritebatch.End();
		}
	}
}
