/*
 * Tracks keyboard, gamepad and mouse across two consecutive polls and turns them into one-shot
 * menu and game actions. Update copies each current state into its Last counterpart and then polls
 * the devices again, so every action property compares the newest poll with the one before it. The
 * properties are edge-triggered: a held key or button reports true only on the first update after
 * it went down. Update must run once per frame before any property is read; a second call in the
 * same frame would make current and last equal and hide new presses.
 */
using Microsoft.Xna.Framework.Input;

namespace ProjectX.ScreenManagment
{
    public class InputState
    {
        /// <summary>
        /// Current and Last fields are public so screens can read raw mouse and gamepad values,
        /// such as mouse clicks, alongside the action properties.
        /// </summary>
        public GamePadState CurrentGamePadState;
        public KeyboardState CurrentKeyboardState;
        public MouseState CurrentMouseState;

        public bool MenuDown
        {
            get
            {
                // Thumbstick movement counts as one press when the stick's Y crosses zero: going
                // from 0 to -0.3 fires once, and staying at -0.8 on the next update does not fire
                // again until the stick returns to zero or above.
                return IsNewKeyPress(Keys.Down) ||
                       (CurrentGamePadState.DPad.Down == ButtonState.Pressed &&
                        LastGamePadState.DPad.Down == ButtonState.Released) ||
                       (CurrentGamePadState.ThumbSticks.Left.Y < 0 &&
                        LastGamePadState.ThumbSticks.Left.Y >= 0);
            }
        }

        public bool MenuLeft
        {
            get
            {
                return IsNewKeyPress(Keys.Left) ||
                       (CurrentGamePadState.DPad.Left == ButtonState.Pressed &&
                        LastGamePadState.DPad.Left == ButtonState.Released) ||
                       (CurrentGamePadState.ThumbSticks.Left.X < 0 &&
                        LastGamePadState.ThumbSticks.Left.X >= 0);
            }
        }

        public bool MenuRight
        {
            get
            {
                return IsNewKeyPress(Keys.Right) ||
                       (CurrentGamePadState.DPad.Right == ButtonState.Pressed &&
                        LastGamePadState.DPad.Right == ButtonState.Released) ||
                       (CurrentGamePadState.ThumbSticks.Left.X > 0 &&
                        LastGamePadState.ThumbSticks.Left.X <= 0);
            }
        }

        /// <summary>
        /// Checks for a "menu select" input action.
        /// </summary>
        public bool MenuSelect
        {
            get
            {
                // The gamepad is checked first, and reading this property records the device in
                // GlobalShare.IsGamepad; if a gamepad button and a key are both new in the same
                // update, the gamepad wins and the flag becomes true.
                if (CurrentGamePadState.Buttons.A == ButtonState.Pressed &&
                    LastGamePadState.Buttons.A == ButtonState.Released ||
                    CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
                    LastGamePadState.Buttons.Start == ButtonState.Released)
                {
                    GlobalShare.IsGamepad = true;
                    return true;
                }
                if (IsNewKeyPress(Keys.Space) || IsNewKeyPress(Keys.Enter))
                {
                    GlobalShare.IsGamepad = false;
                    return true;
                }
                return false;
            }
        }

        public bool MenuCancel
        {
            get
            {
                return (IsNewKeyPress(Keys.Escape)) ||
                       (CurrentGamePadState.Buttons.B == ButtonState.Pressed &&
                        LastGamePadState.Buttons.B == ButtonState.Released) ||
                       (CurrentGamePadState.Buttons.Back == ButtonState.Pressed &&
                        LastGamePadState.Buttons.Back == ButtonState.Released);
            }
        }

        public bool PauseGame
        {
            get
            {
                // Escape also satisfies MenuCancel, and gamepad Start also satisfies MenuSelect,
                // so one press can raise more than one action.
                return IsNewKeyPress(Keys.Escape) ||
                       (CurrentGamePadState.Buttons.Start == ButtonState.Pressed &&
                        LastGamePadState.Buttons.Start == ButtonState.Released);
            }
        }

        public bool MarkReady
        {
            get
            {
                return IsNewKeyPress(Keys.X) ||
                       (CurrentGamePadState.Buttons.X == ButtonState.Pressed &&
                        LastGamePadState.Buttons.X == ButtonState.Released);
            }
        }

        public bool YButton
        {
            get
            {
                return IsNewKeyPress(Keys.Y) ||
                       (CurrentGamePadState.Buttons.Y == ButtonState.Pressed &&
                        LastGamePadState.Buttons.Y == ButtonState.Released);
            }
        }

        public MouseState LastMouseState;
        public GamePadState LastGamePadState;
        public KeyboardState LastKeyboardState;

        public void Update()
        {
            LastKeyboardState = CurrentKeyboardState;
            LastGamePadState = CurrentGamePadState;
            LastMouseState = CurrentMouseState;

            CurrentKeyboardState = Keyboard.GetState();
            // The gamepad is read for GlobalShare.ControllingPlayer only, so other pads are
            // ignored.
            CurrentGamePadState = GamePad.GetState(GlobalShare.ControllingPlayer);
            CurrentMouseState = Mouse.GetState();
        }

        // Helper for checking if a key was newly pressed during this update.
        private bool IsNewKeyPress(Keys key)
        {
            return (CurrentKeyboardState.IsKeyDown(key) &&
                    LastKeyboardState.IsKeyUp(key));
        }

        public bool MenuUp
        {
            get
            {
                return IsNewKeyPress(Keys.Up) ||
                       (CurrentGamePadState.DPad.Up == ButtonState.Pressed &&
                        LastGamePadState.DPad.Up == ButtonState.Released) ||
                       (CurrentGamePadState.ThumbSticks.Left.Y > 0 &&
                        LastGamePadState.ThumbSticks.Left.Y <= 0);
            }
        }
    }
}
