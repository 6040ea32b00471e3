/*
 * Keeps a ring of recent text lines and draws them over a translucent black 300x300 box that F1
 * shows or hides. The constructor publishes itself as the static logger, so any code can call
 * NewLine once one instance exists. Update must run once per frame with the current keyboard
 * state: it detects the F1 press edge and, after any frame that logged lines, appends a dashed
 * separator. Draw walks the ring from the slot that will be written next.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Discord.Debug {
	public class DebugLogger {
		/// <summary>
		/// Set by the constructor to the most recently built instance; NewLine dereferences it.
		/// </summary>
		public static DebugLogger logger;

		public string[] _Lines = new string[15];
		private readonly Microsoft.Xna.Framework.Vector2 _Position;
		private readonly Microsoft.Xna.Framework.Vector2 _RecPosition;
		private readonly SpriteFont _font;
		private readonly RectangleBrush _rectangle;
		private Vector2 _lineOffest = new Vector2(10, 15);
		KeyboardState _KeyboardStateNew;
		KeyboardState _KeyboardStateOld;
		private bool _NewEntry;
		private int _Startindex;
		private int _currentcount;
		private int _currentline;
		private bool visible;

		public DebugLogger(Game game, Vector2 Position, SpriteFont font) {
			logger = this;
			_rectangle = new RectangleBrush(300, 300, new Color(0, 0, 0, 155), new Color(0, 0, 0, 155));
			_rectangle.Load(game.GraphicsDevice);
			// The brush is drawn at Position shifted by half its size, e.g. Position (0,0) gives
			// (150,150) for the 300x300 box.
			_RecPosition = new Vector2(Position.X + _rectangle.Width / 2, Position.Y + _rectangle.Height / 2);
			_Position = Position;
			_font = font;
		}

		public static void NewLine(string s) {
			logger.AddLine(s);
		}

		/// <summary>
		/// Writes at _currentline, then advances it; after slot 13 it wraps to 0, so slots 0 to 13
		/// are reused and _currentcount stops at 14.
		/// </summary>
		public void AddLine(string s) {
			_NewEntry = true;
			_Lines[_currentline] = s;
			_Startindex = _currentline;
			_currentline++;
			if (_currentline >= 14) {
				_currentline = 0;
			}
			if (_currentcount < 14) _currentcount++;
		}

		public void Update(KeyboardState _KeyboardStateNew) {
			// Toggles only on the frame F1 goes from up to down, so holding the key flips
			// visibility once.
			if (_KeyboardStateNew.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F1) && _KeyboardStateOld.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.F1)) {
				if (visible) visible = false;
				else visible = true;
			}
			if (_NewEntry) {
				AddLine("-------------");
				// Cleared after the separator's own AddLine, which set the flag again, so the
				// separator does not trigger another.
				_NewEntry = false;
			}
			_KeyboardStateOld = _KeyboardStateNew;
		}

		public void Draw(SpriteBatch sb) {
			if (visible) {
				_rectangle.Draw(sb, _RecPosition, 0);
				int index = _currentline;

				Vector2 LineOffset = _lineOffest;
				do {
					if (_Lines[index] != null) {
						sb.DrawString(_font, _Lines[index], _Position + LineOffset, Color.White);
						LineOffset.Y += _lineOffest.Y;
					}

					index++;
					// Wraps by the number of filled slots, so before the ring fills, empty slots
					// past the last entry are not visited.
					if (index > _currentcount) {
						index = 0;
					}
				} while (index != _currentline);
			}
		}
	}
}
