/*
 * Outlines rectangles with four one-pixel lines drawn through a white LineBrush, tinted by the
 * colour passed to each call. One overload takes an integer Rectangle and the other a RectangleF
 * read through its underscore fields; both build the four corners and then draw the top, left,
 * bottom and right edges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Graphics {
	public class RectangleDrawer {
		private readonly LineBrush line;

		public RectangleDrawer(GraphicsDevice gd) {
			// White brush, so the colour passed to Draw sets the line's final colour.
			line = new LineBrush(1, Color.White);
			line.Load(gd);
		}

		public void Draw(SpriteBatch sb, Rectangle rect, Color color) {
			Vector2 topleft = new Vector2(rect.X, rect.Y);
			Vector2 topright = new Vector2(rect.Right, rect.Y);
			Vector2 bottomleft = new Vector2(rect.X, rect.Bottom);
			Vector2 bottomright = new Vector2(rect.Right, rect.Bottom);

			// Each edge runs corner to corner, so adjacent edges share their end pixels.
			line.Draw(sb, topleft, topright, 0, color);
			line.Draw(sb, topleft, bottomleft, 0, color);
			line.Draw(sb, bottomleft, bottomright, 0, color);
			line.Draw(sb, bottomright, topright, 0, color);
		}

		public void Draw(SpriteBatch sb, RectangleF rect, Color color) {
			Vector2 topleft = new Vector2(rect._X, rect._Y);
			Vector2 topright = new Vector2(rect._Right, rect._Y);
			Vector2 bottomleft = new Vector2(rect._X, rect._Bottom);
			Vector2 bottomright = new Vector2(rect._Right, rect._Bottom);

			line.Draw(sb, topleft, topright, 0, color);
			line.Draw(sb, topleft, bottomleft, 0, color);
			line.Draw(sb, bottomleft, bottomright, 0, color);
			line.Draw(sb, bottomright, topright, 0, color);
		}
	}
}
