/*
 * Draws a list of Stat label and value pairs over a translucent white 200x150 box that F11 shows
 * or hides. The constructor publishes itself as the static Stats, so NewStat and Remove work from
 * anywhere once one instance exists. Update must run once per frame to detect the F11 press edge.
 * Draw lays entries out in columns: each is 20 pixels below the previous, with its value 105
 * pixels right of its label.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Discord.Debug {
	public class DebugStats {
		public static DebugStats Stats;
		private readonly Vector2 _displayOffset = new Vector2(105, 0);
		private readonly Vector2 _RecPosition;
		private readonly Vector2 _lineOffest = new Vector2(15, 15);
		private readonly SpriteFont _font;
		private readonly RectangleBrush _rectangle;
		/// <summary>
		/// Horizontal step to the next column when a column overflows the background height.
		/// </summary>
		private int _HorizontelOffset = 150;
		private int _VerticalOffset = 20;
		private int _backgroundHeight = 150;
		public List<Stat> _statlist;
		private Vector2 _Position;
		private bool visible;
		KeyboardState _KeyboardStateOld;

		public DebugStats(GraphicsDevice gd, Vector2 Position, SpriteFont font) {
			_statlist = new List<Stat>();
			Stats = this;
			_rectangle = new RectangleBrush(200, _backgroundHeight, new Color(255, 255, 255, 155), new Color(255, 255, 255, 155));
			_rectangle.Load(gd);
			_RecPosition = new Vector2(Position.X + _rectangle.Width / 2, Position.Y + _rectangle.Height / 2);
			_Position = Position;
			_font = font;
		}

		public bool Visible {
			get {
				return visible;
			}
			set {
				visible = value;
			}
		}

		public static void NewStat(Stat s) {
			Stats.AddStat(s);
		}

		public static void Remove(Stat s) {
			Stats.RemoveStat(s);
		}

		public void AddStat(Stat s) {
			_statlist.Add(s);
		}

		public void RemoveStat(Stat s) {
			// Removes by List.Remove, so only the first matching entry goes and a missing one is
			// ignored.
			_statlist.Remove(s);
		}

		public void Update(KeyboardState _KeyboardStateNew) {
			if (_KeyboardStateNew.IsKeyDown(Keys.F11) && _KeyboardStateOld.IsKeyUp(Keys.F11)) {
				if (visible) visible = false;
				else visible = true;
			}
			_KeyboardStateOld = _KeyboardStateNew;
		}

		public void Draw(SpriteBatch sb) {
			if (visible) {
				_rectangle.Draw(sb, _RecPosition, 0);
				Vector2 offset = _Position + _lineOffest;
				for (int i = 0; i < _statlist.Count; i++) {
					sb.DrawString(_font, _statlist[i]._display, offset, Color.Black);
					sb.DrawString(_font, _statlist[i]._valueDisplay, offset + _displayOffset, Color.Blue);
					offset.Y += _VerticalOffset;
					// Eight entries fit a column: after the eighth, Y is 160 past the column
					// start, more than the 150 height, so the next entry starts at the top, 150
					// pixels further right.
					if (offset.Y > _Position.Y + _lineOffest.Y + _backgroundHeight) {
						offset.Y = _Position.Y + _lineOffest.Y;
						offset.X += _HorizontelOffset;
					}
				}
			}
		}
	}
}
