/*
 * Captures one frame of a soldier's control input, either from the local keyboard, mouse and
 * gamepad or from a network packet, and can write it back to a packet. The device constructor
 * merges device states with the soldier's current state and quantizes movement to a few fixed
 * levels. It also stores the raw device states so that the next frame can detect button presses by
 * comparing against them. Serialize and the PacketReader constructor mirror each other: the
 * movement stick fits in one byte, the aim direction in one byte as an angle, nine flags in a
 * ushort, then the 32-bit fire seed. Only the quantized stick levels survive that round trip
 * exactly.
 */
using Discord;
using ProjectX.Weapons;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace ProjectX.Gameplay.Soldier
{
    /// <summary>
    /// As a struct, every assignment copies all fields, including the three device states.
    /// </summary>
    public struct SoldierInput
    {
        /// <summary>
        /// Movement vector where negative Y means up, since both W and the inverted gamepad Y give
        /// negative values; after the device constructor each component is one of 0, ±0.25, ±0.65
        /// or ±1.
        /// </summary>
        public Vector2 LeftStick;
        /// <summary>
        /// Aim direction; only its angle is sent over the network, not its length.
        /// </summary>
        public Vector2 RightStick;
        public bool IsCrouching;
        public bool IsFiring;
        public bool IsJumping;
        public bool IsMeleeAttack;
        public bool IsReloading;
        public bool IsRolling;
        public bool IsSwitchingWeapon;
        public bool IsThrowingItem;
        public bool IsSniperMode;
        
        //local
        public GamePadState GamePadState;
        /// <summary>
        /// The device states serve only local edge detection on the next frame; Serialize never
        /// writes them and the packet constructor resets them to defaults.
        /// </summary>
        public KeyboardState KeyboardState;
        public MouseState MouseState;

        // Deterministic
        public UInt32 Fire_Seed;

        /// <summary>
        /// The ±0.1 thresholds act as a dead zone; every nonzero quantized level (the smallest is
        /// 0.25) passes them.
        /// </summary>
        public bool IsAttemptingMoveLeft
        {
            get { return LeftStick.X < -0.1f; }
        }

        public bool IsAttemptingMoveRight
        {
            get { return LeftStick.X > 0.1f; }
        }

        /// <summary>
        /// Up is negative Y, matching the W key and the inverted gamepad stick.
        /// </summary>
        public bool IsAttemptingMoveUp
        {
            get { return LeftStick.Y < -0.1f; }
        }

        public bool IsAttemptingMoveDown
        {
            get { return LeftStick.Y > 0.1f; }
        }

        /// <summary>
        /// All-zero input with default device states, used as a neutral value.
        /// </summary>
        private static readonly SoldierInput empty = new SoldierInput(Vector2.Zero, Vector2.Zero, false, false, false, false, false, false, false, false, false);
        public static SoldierInput Empty
        { get { return empty; } }

        /// <summary>
        /// Leaves the device states at their defaults and Fire_Seed at 0.
        /// </summary>
        public SoldierInput(Vector2 leftStick, Vector2 rightStick, bool isJumping, bool isCrouching, bool isFiring, bool isReloading, bool isSwitchingWeapon, bool isRolling, bool isThrowingItem, bool isMeleeAttack, bool isSniperMode)
        {
            LeftStick = leftStick;
            RightStick = rightStick;
            IsJumping = isJumping;
            IsCrouching = isCrouching;
            IsFiring = isFiring;
            IsReloading = isReloading;
            IsSwitchingWeapon = isSwitchingWeapon;
            IsRolling = isRolling;
            IsThrowingItem = isThrowingItem;
            IsMeleeAttack = isMeleeAttack;

            IsSniperMode = isSniperMode;

            GamePadState = new GamePadState();
            KeyboardState = new KeyboardState();
            MouseState = new MouseState();

            Fire_Seed = 0;
        }

        /// <summary>
        /// Reads fields in the order Serialize writes them after its packet-type byte; this
        /// constructor does not read that byte, so the caller must already have consumed it.
        /// </summary>
        public SoldierInput(PacketReader packetReader)
        {
            if (packetReader == null)
                throw new ArgumentNullException("packetReader");

            // leftstick
            int tempByte1 = packetReader.ReadByte();
            // Each axis comes from a 4-bit field holding the level index plus 3 (0..6); the axes
            // and the flags below are taken in the reverse of the order Serialize adds them.
            // Example: a stored 5 gives 2, which maps to 0.65.
            int LeftStickY = Utility.ReadIntFromBitfield(ref tempByte1, 4) - 3;
            int LeftStickX = Utility.ReadIntFromBitfield(ref tempByte1, 4) - 3;
            LeftStick = new Vector2(LeftStickX, LeftStickY);
            // Index 0 stays 0, and ±1, ±2, ±3 become ±0.25, ±0.65, ±1, the same table that
            // Serialize and the quantizer use; stored values 7..15 would remain raw integers
            // 4..12.
            if (LeftStick.X == -1)
                LeftStick.X = -0.25f;
            else if (LeftStick.X == -2)
                LeftStick.X = -0.65f;
            else if (LeftStick.X == -3)
                LeftStick.X = -1.00f;
            else if (LeftStick.X == 1)
                LeftStick.X = 0.25f;
            else if (LeftStick.X == 2)
                LeftStick.X = 0.65f;
            else if (LeftStick.X == 3)
                LeftStick.X = 1.00f;

            if (LeftStick.Y == -1)
                LeftStick.Y = -0.25f;
            else if (LeftStick.Y == -2)
                LeftStick.Y = -0.65f;
            else if (LeftStick.Y == -3)
                LeftStick.Y = -1.00f;
            else if (LeftStick.Y == 1)
                LeftStick.Y = 0.25f;
            else if (LeftStick.Y == 2)
                LeftStick.Y = 0.65f;
            else if (LeftStick.Y == 3)
                LeftStick.Y = 1.00f;

            // rightstick
            float val = packetReader.ReadByte() * MathHelper.TwoPi / 256f;
            // The byte is an angle in steps of 1/256 of a turn: 64 gives 64 × 2π / 256 = π/2.
            RightStick = Utility.RadiansToVector2(val);

            // bitfield
            int tempByte2 = packetReader.ReadUInt16();
            // Nine flags are read in the reverse of Serialize's order, so IsSniperMode, which is
            // added last, comes out first.
            IsSniperMode = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsMeleeAttack = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsThrowingItem = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsRolling = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsSwitchingWeapon = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsReloading = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsFiring = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsCrouching = Utility.ReadBoolFromBitfield(ref tempByte2);
            IsJumping = Utility.ReadBoolFromBitfield(ref tempByte2);

            // The 32-bit fire seed is passed through unchanged.
            Fire_Seed = packetReader.ReadUInt32();

            GamePadState = new GamePadState();
            KeyboardState = new KeyboardState();
            MouseState = new MouseState();
        }

        /// <summary>
        /// Writes nine bytes: packet type, stick byte, aim byte, ushort flags and the UInt32 seed.
        /// </summary>
        public void Serialize(PacketWriter packetWriter)
        {
            if (packetWriter == null)
                throw new ArgumentNullException("packetWriter");

            // Known state.
            packetWriter.Write((byte)World.PacketTypes.SoldierInput);

            // Left stick.
            var stick_X = 0;
            var stick_Y = 0;
            // Exact float comparisons work because the device constructor only produces these
            // literal levels; any other value, such as a raw unquantized stick, encodes as 0.
            if (LeftStick.X == -1)
                stick_X = -3;
            else if (LeftStick.X == 1)
                stick_X = 3;
            else if (LeftStick.X == -.65f)
                stick_X = -2;
            else if (LeftStick.X == .65f)
                stick_X = 2;
            else if (LeftStick.X == -.25f)
                stick_X = -1;
            else if (LeftStick.X == .25f)
                stick_X = 1;

            if (LeftStick.Y == -1)
                stick_Y = -3;
            else if (LeftStick.Y == 1)
                stick_Y = 3;
            else if (LeftStick.Y == -.65f)
                stick_Y = -2;
            else if (LeftStick.Y == .65f)
                stick_Y = 2;
            else if (LeftStick.Y == -.25f)
                stick_Y = -1;
            else if (LeftStick.Y == .25f)
                stick_Y = 1;

            // Example: X = -0.25 and Y = 1 give indices -1 and 3, which are stored as 2 and 6 in
            // two 4-bit fields.
            int value = 0;
            Utility.AddToBitfield(ref value, 4, stick_X + 3);
            Utility.AddToBitfield(ref value, 4, stick_Y + 3);
            packetWriter.Write((byte)value);

            // Right stick.
            float rotation = Utility.Vector2ToRadians(RightStick);
            // The angle is scaled to 256 steps per turn and truncated to a byte, so π gives 128;
            // the resolution is about 1.4 degrees.
            packetWriter.Write((byte)(rotation * 256.0f / MathHelper.TwoPi));

            // Bitfield.
            value = 0;
            // Nine flags need more than a byte, hence the ushort; this order must stay the reverse
            // of the reading constructor's.
            Utility.AddToBitfield(ref value, IsJumping);
            Utility.AddToBitfield(ref value, IsCrouching);
            Utility.AddToBitfield(ref value, IsFiring);
            Utility.AddToBitfield(ref value, IsReloading);
            Utility.AddToBitfield(ref value, IsSwitchingWeapon);
            Utility.AddToBitfield(ref value, IsRolling);
            Utility.AddToBitfield(ref value, IsThrowingItem);
            Utility.AddToBitfield(ref value, IsMeleeAttack);
            Utility.AddToBitfield(ref value, IsSniperMode);
            packetWriter.Write((ushort)value);

            packetWriter.Write(Fire_Seed);
        }

        /// <summary>
        /// Builds the local player's input for one frame; previousInput must hold the previous
        /// frame's value, because press edges are found where a button is down now and was up
        /// before.
        /// </summary>
        public SoldierInput(Soldier soldier, ref SoldierInput previousInput, ref GamePadState gamePadState, ref KeyboardState keyboardState, ref MouseState mouseState, Vector2 aimVector, uint seed, bool IsSniping)
        {
            bool AllocatedInput = false;

            // Ongoing actions start from the soldier's movement state and the selected weapon's
            // state, so a roll, throw, melee, jump, switch or reload in progress is still
            // reported; later checks mostly only set flags true, though IsJumping and IsFiring are
            // assigned outright.
            IsCrouching = false;
            IsRolling = soldier.StateMachine.CurrentState.State == Soldier_State.Rolling;
            IsThrowingItem = soldier.StateMachine.weaponManager.SelectedWeapon.State == WeaponState.ThrowingItem;
            IsMeleeAttack = soldier.StateMachine.weaponManager.SelectedWeapon.State == WeaponState.Melee;
            IsJumping = soldier.StateMachine.CurrentState.State == Soldier_State.Jumping;
            IsSwitchingWeapon = soldier.StateMachine.weaponManager.SelectedWeapon.State == WeaponState.PutAway;
            IsReloading = soldier.StateMachine.weaponManager.SelectedWeapon.State == WeaponState.Reloading;
            LeftStick = Vector2.Zero;
            IsSniperMode = IsSniping;

            // Firing and melee read the mouse directly here, while scroll-wheel switching uses the
            // mouseState parameter.
            MouseState curMouseState = Mouse.GetState();

            // keyboard inputs.
            if (keyboardState.IsKeyDown(Keys.A))
            {
                LeftStick += Vector2.UnitX * -1;
                AllocatedInput = true;
            }
            if (keyboardState.IsKeyDown(Keys.D))
            {
                LeftStick += Vector2.UnitX;
                AllocatedInput = true;
            }
            if (keyboardState.IsKeyDown(Keys.W))
            {
                LeftStick += Vector2.UnitY * -1;
                AllocatedInput = true;
            }
            if (keyboardState.IsKeyDown(Keys.S))
            {
                LeftStick += Vector2.UnitY;
                AllocatedInput = true;
            }
            // S both moves down and crouches.
            if (keyboardState.IsKeyDown(Keys.LeftControl) || keyboardState.IsKeyDown(Keys.S))
            {
                IsCrouching = true;
                AllocatedInput = true;
            }
            // E toggles sniper mode relative to IsSniping, and only on the frame the key goes
            // down.
            if(keyboardState.IsKeyDown(Keys.E) && previousInput.KeyboardState.IsKeyUp(Keys.E))
            {
                IsSniperMode = !IsSniping;
                AllocatedInput = true;
            }
            // Rolling needs Left Shift down on both this frame and the previous one, and it does
            // not mark keyboard input as used.
            if(keyboardState.IsKeyDown(Keys.LeftShift) && previousInput.KeyboardState.IsKeyDown(Keys.LeftShift))
            {
                IsRolling = true;
            }
            if (keyboardState.IsKeyDown(Keys.G))
            {
                IsThrowingItem = true;
                AllocatedInput = true;
            }

            // Gamepad movement, crouch, roll, throw and sniper toggle are read only when none of
            // the keyboard keys above were used, so the keyboard takes precedence.
            if(AllocatedInput == false)
            {
                // controller inputs configuration
                // set movement stick.
                LeftStick = gamePadState.ThumbSticks.Left;
                // invert self.Y - to fit with body direction.
                LeftStick.Y = -LeftStick.Y;
                // Check if shoulder buttons are held down.
                if (gamePadState.Triggers.Left > 0.2f)
                    IsCrouching = true;
                // Roll and the sniper toggle react to the press edge; crouch and throw react while
                // the button is held.
                if (previousInput.GamePadState.Buttons.LeftShoulder == ButtonState.Released
                    && gamePadState.Buttons.LeftShoulder == ButtonState.Pressed)
                    IsRolling = true;
                if (gamePadState.Buttons.RightShoulder == ButtonState.Pressed)
                    IsThrowingItem = true;

                if (gamePadState.Buttons.RightStick == ButtonState.Pressed && previousInput.GamePadState.Buttons.RightStick == ButtonState.Released)
                    IsSniperMode = !IsSniping;
            }

            // Quantizes movement into the fixed levels that the packet format can carry.
            if (LeftStick != Vector2.Zero)
            {
                Vector2 temp = new Vector2(LeftStick.X, LeftStick.Y);
                float fixer = 0;
                // X is pushed outward by |Y|, so diagonals register as strong horizontal movement;
                // with |X| ≤ 0.1 the fixer stays 0 and X is dropped. Example: stick (0.5, 0.3)
                // gives a fixer of 0.8, then X = 0.65 and Y = 0.25; keys A+W give (-1, -1) and a
                // fixer of -2, clamped to -1.
                if (LeftStick.X > 0.1f)
                    fixer = LeftStick.X + Math.Abs(LeftStick.Y);
                else if (LeftStick.X < -0.1f)
                    fixer = LeftStick.X - Math.Abs(LeftStick.Y);

                fixer = fixer > 1 ? 1 : fixer;
                fixer = fixer < -1 ? -1 : fixer;

                temp.X = fixer;

                // Bands: beyond 0.95 becomes 1, beyond 0.4 becomes 0.65, beyond 0.1 becomes 0.25,
                // anything else 0, mirrored for negative values.
                if (temp.X < -0.95f)
                    temp.X = -1;
                else if (temp.X > 0.95f)
                    temp.X = 1;
                else if (temp.X < -0.4f)
                    temp.X = -0.65f;
                else if (temp.X > 0.4f)
                    temp.X = 0.65f;
                else if (temp.X < -0.1f)
                    temp.X = -0.25f;
                else if (temp.X > 0.1f)
                    temp.X = 0.25f;
                else
                    temp.X = 0;

                // Y is banded from its raw value without the mixing used for X, so -0.9 becomes
                // -0.65.
                if (temp.Y < -0.95f)
                    temp.Y = -1;
                else if (temp.Y > 0.95f)
                    temp.Y = 1;
                else if (temp.Y < -0.4f)
                    temp.Y = -0.65f;
                else if (temp.Y > 0.4f)
                    temp.Y = 0.65f;
                else if (temp.Y < -0.1f)
                    temp.Y = -0.25f;
                else if (temp.Y > 0.1f)
                    temp.Y = 0.25f;
                else
                    temp.Y = 0;

                LeftStick = temp;
            }
            else
            {
                // The D-pad is a fallback used only when no movement came from keys or stick; it
                // writes full ±1 levels, which encode exactly.
                if (gamePadState.IsButtonDown(Buttons.DPadLeft))
                {
                    LeftStick.X = -1;
                }
                else if (gamePadState.IsButtonDown(Buttons.DPadRight))
                {
                    LeftStick.X = 1;
                }
                if (gamePadState.IsButtonDown(Buttons.DPadDown))
                {
                    LeftStick.Y = 1;
                }
                else if (gamePadState.IsButtonDown(Buttons.DPadUp))
                {
                    LeftStick.Y = -1;
                }
            }

            // GlobalShare.IsGamepad picks the aim source; without a gamepad the aimVector argument
            // is used.
            if (GlobalShare.IsGamepad == false)
            {
                RightStick = aimVector;
            }
            else
            {
                // set aiming stick.
                if (gamePadState.ThumbSticks.Right == Vector2.Zero)
                {
                    // With no right-stick input, an idle soldier keeps aimVector, while a moving
                    // one aims straight left or right in its direction of travel (0.12 threshold).
                    if (LeftStick == Vector2.Zero)
                    {
                        RightStick = aimVector;
                    }
                    else
                    {
                        RightStick = Vector2.Zero;
                        if (LeftStick.X < -0.12f)
                            RightStick.X = -1;
                        else if (LeftStick.X > 0.12f)
                            RightStick.X = 1;

                        RightStick.Y = -RightStick.Y;

                        // Skips normalizing when horizontal movement is below the threshold, since
                        // a zero vector has no length to divide by.
                        if (RightStick != Vector2.Zero)
                            RightStick.Normalize();
                    }
                }
                else
                {
                    // Right-stick Y is inverted to the same up-is-negative convention as movement,
                    // then made unit length.
                    RightStick = gamePadState.ThumbSticks.Right;
                    RightStick.Y = -RightStick.Y;
                    if (RightStick != Vector2.Zero)
                        RightStick.Normalize();
                }
            }

            AllocatedInput = false;
            // Set self.IsJumping status.
            if (keyboardState.IsKeyDown(Keys.Space))
            {
                IsJumping = true;
                AllocatedInput = true;
            }
            if (!AllocatedInput)
            {
                // The A button is read as a level, so holding it reports jumping every frame; this
                // replaces the value taken from the soldier's state.
                IsJumping = gamePadState.IsButtonDown(Buttons.A);
            }

            // Set self.IsFiring status.
            IsFiring = false;
            // Firing is level-triggered: the left mouse button held, or the right trigger past
            // 0.5.
            if (GlobalShare.IsGamepad == false)
            {
                IsFiring = (curMouseState.LeftButton == ButtonState.Pressed) ? true : false;
            }
            else
            {
                IsFiring = (gamePadState.Triggers.Right > 0.5f) ? true : false;
            }

            AllocatedInput = false;
            // Set self.IsReloading status.
            if (keyboardState.IsKeyDown(Keys.R))
            {
                IsReloading = true;
                AllocatedInput = true;
            }
            if (!AllocatedInput)
            {
                // R is level-triggered, while the X button counts only on its press edge.
                if (gamePadState.Buttons.X == ButtonState.Pressed && previousInput.GamePadState.Buttons.X == ButtonState.Released)
                    IsReloading = true;
            }

            AllocatedInput = false;
            MouseState = curMouseState;
            // Set self.IsSwitchingWeapon status.
            if (keyboardState.IsKeyDown(Keys.Q) && previousInput.KeyboardState.IsKeyUp(Keys.Q) || mouseState.ScrollWheelValue != previousInput.MouseState.ScrollWheelValue)
            {
                // Any scroll-wheel change between the stored previous state and mouseState counts,
                // in either direction.
                IsSwitchingWeapon = true;
                AllocatedInput = true;
            }
            if (!AllocatedInput)
            {
                if (gamePadState.Buttons.Y == ButtonState.Pressed && previousInput.GamePadState.Buttons.Y == ButtonState.Released)
                    IsSwitchingWeapon = true;
            }

            AllocatedInput = false;
            // Set self.IsMeleeAttack status.
            if (curMouseState.RightButton == ButtonState.Pressed && previousInput.MouseState.RightButton == ButtonState.Released)
            {
                // Melee triggers on the right button's press edge, compared with the previous
                // frame's stored MouseState.
                IsMeleeAttack = true;
                AllocatedInput = true;
            }
            if (!AllocatedInput)
            {
                if (gamePadState.Buttons.B == ButtonState.Pressed && previousInput.GamePadState.Buttons.B == ButtonState.Released)
                    IsMeleeAttack = true;
            }

            // Storing the raw device states lets the next frame's previousInput supply the edge
            // tests; MouseState ends up as the mouseState parameter, replacing the value set
            // earlier.
            GamePadState = gamePadState;
            KeyboardState = keyboardState;
            MouseState = mouseState;
            Fire_Seed = seed;
        }
    }
}
