/*
 * Drives a soldier while on a ladder: each frame, Update reads the soldier's input and its ladder
 * and ground flags, adds climb or slide velocity, drives the climb animations and returns the next
 * state. _moveType tracks climbing, sliding down or idle, and _atTopOfLadder blocks further upward
 * climbing after a pop off the top. PredicateVelocity repeats the same decisions over a span of
 * time to estimate velocity, saving and restoring those two fields around the run. Enter stows the
 * weapon for climbing, and Exit brings it back, clears the root bone offsets and sets a ladder
 * lockout.
 */
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public class PState_Climbing : PState
    {
        bool _atTopOfLadder;

        MoveType _moveType;
        MoveType _moveType_save;

        /// <summary>
        /// Base climb speed before scaling by Speed_Climb; Update applies it whole, while
        /// PredicateVelocity adds a ninth of it per pass.
        /// </summary>
        const float climbVelocity = 4.4f;

        bool _save_atTopOfLadder;

        public PState_Climbing(SoldierClassData p, SoldierStateMachine stateMachine)
            : base(p, stateMachine)
        {
            State = Soldier_State.Climbing;
            // Subscribed once in the constructor, because the state instance is reused for every
            // climb.
            soldierClass.AnimationClimb_Move.FrameChanged += new Discord.SkeletalAnimation.AnimationFrameChanged(_currentAnimation_FrameChanged);
        }

        void _currentAnimation_FrameChanged(int frame)
        {
            // Footsteps play on frames 2 and 10 (left) and 6 and 14 (right).
            if (frame == 2 || frame == 10)
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Ladder_Left, soldier);
            else if (frame == 6 || frame == 14)
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Ladder_Right, soldier);
        }

        enum MoveType
        {
            Idle,
            Up,
            Down
        }

        /// <summary>
        /// Snapshot of the two fields of this state that PredicateVelocity changes.
        /// </summary>
        public override void SaveState()
        {
            _moveType_save = _moveType;
            _save_atTopOfLadder = _atTopOfLadder;
        }
        public override void LoadState()
        {
            _moveType = _moveType_save;
            _atTopOfLadder = _save_atTopOfLadder;
        }

        public override void Enter()
        {
            soldierClass.AnimationClimb_GetOn.Play(true);
            soldier.WeaponManager.SelectedWeapon.PutAwayClimb();
            // Reset on each entry because the instance is shared between climbs.
            _atTopOfLadder = false;

            _moveType = MoveType.Idle;
            soldierClass.AnimationClimb_Move.Play(true);

            GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Mount_Ladder, soldier);
        }

        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            // Mirrors Update's branches without animation or state changes, so the two must be
            // edited together.
            SaveState();
            Vector2 velocityDelta = Vector2.Zero;

            // Runs one pass per elapsedTime slice of length, so elapsedTime must be positive or
            // only a break ends the loop; length is passed by ref and comes back reduced by the
            // slices simulated.
            while (length > 0)
            {
                if (soldier.CanJump == true)
                {
                    soldier.IsOnLadder = false;
                    break;
                }
                else if (soldier.Input.IsAttemptingMoveUp == true && _atTopOfLadder == false)
                {
                    if (soldier.IsOnLadder == false)
                        break;

                    if (_moveType != MoveType.Up)
                    {
                        _moveType = MoveType.Up;
                    }

                    // Example: with Speed_Climb 1, each upward pass adds -4.4 / 9 ≈ -0.49 to Y.
                    velocityDelta.Y += (-climbVelocity) * soldier.Attributes.Speed_Climb / 9;
                }
                else if (soldier.Input.IsAttemptingMoveDown == true && soldier.IsOnLadder == true)
                {
                    if (soldier.IsOnLadder == false || soldier.IsOnGround == true)
                    {
                        break;
                    }
                    _atTopOfLadder = false;

                    if (_moveType != MoveType.Down)
                    {
                        _moveType = MoveType.Down;
                    }

                    // Only a full-down stick, quantized to 1, exceeds 0.95; it slides at
                    // Settings.Gravity per pass.
                    if (soldier.Input.LeftStick.Y > 0.95f)
                    {
                        velocityDelta.Y += Settings.Gravity;
                    }
                    else
                    {
                        velocityDelta.Y += climbVelocity * soldier.Attributes.Speed_Climb / 9f;
                    }
                }
                else
                {
                    if (soldier.IsOnLadder == false)
                        break;

                    _moveType = MoveType.Idle;
                }

                length -= elapsedTime;
            }

            // Restores _moveType and _atTopOfLadder only.
            LoadState();
            return velocityDelta;
        }

        /// <summary>
        /// Branch order sets priority: jump first, then climbing up, then down, then idle.
        /// </summary>
        public override Soldier_State Update(float elapsedTime)
        {
            if (soldier.CanJump == true)
            {
                soldier.IsOnLadder = false;
                return Soldier_State.Jumping;
            }
            else if (soldier.Input.IsAttemptingMoveUp == true && _atTopOfLadder == false)
            {
                // Pressing up after leaving the ladder's top pops the soldier off: _atTopOfLadder
                // stops more upward climbing, and DoLadderPop is set before switching to Jumping.
                if (soldier.IsOnLadder == false)
                {
                    _atTopOfLadder = true;
                    soldier.IsOnLadder = false;
                    soldier.DoLadderPop = true;
                    return Soldier_State.Jumping;
                }

                // Velocity is added only on frames that checkFrame allows, so the climb moves in
                // pulses that follow the animation.
                if (checkFrame() == true)
                {
                    soldier.Velocity.Y += (-climbVelocity) * soldier.Attributes.Speed_Climb;
                }

                // Animation setup runs once, when upward movement starts, not every frame.
                if (_moveType != MoveType.Up)
                {
                    soldierClass.AnimationClimb_Move.Play(true);
                    soldierClass.AnimationClimb_Move.Speed = soldier.Attributes.Speed_Climb;
                    soldierClass.AnimationClimb_Move.Reverse = false;
                    soldier.Skeleton.RootBone.PositionOffset = new Vector2(0, soldier.Skeleton.RootBone.PositionOffset.Y);
                    _moveType = MoveType.Up;
                }

                if (soldierClass.AnimationClimb_Slide.CurrentTick != 0)
                    soldierClass.AnimationClimb_Slide.SetTick(0);
            }
            else if (soldier.Input.IsAttemptingMoveDown == true && soldier.IsOnLadder == true)
            {
                // The outer branch already requires IsOnLadder, so reaching the ground is what
                // triggers this; only bots and local soldiers leave the state here.
                if (soldier.IsOnLadder == false || soldier.IsOnGround == true)
                {
                    if (soldier.IsBot == true || soldier.IsLocal == true)
                    {
                        soldier.IsOnLadder = false;
                        return Soldier_State.Falling;
                    }
                }

                _atTopOfLadder = false;

                // A full-down stick slides: gravity-speed descent, the move animation stopped, the
                // slide animation played and the root bone shifted 10 units left.
                if (soldier.Input.LeftStick.Y > 0.95f)
                {
                    soldier.Velocity.Y += Settings.Gravity;
                    soldierClass.AnimationClimb_Move.Stop();
                    soldierClass.AnimationClimb_Slide.Play(soldierClass.AnimationClimb_Slide.TotalTicks, true);
                    soldier.Skeleton.RootBone.PositionOffset = new Vector2(-10, soldier.Skeleton.RootBone.PositionOffset.Y);
                }
                else
                {
                    if (checkFrame() == true)
                    {
                        soldier.Velocity.Y += climbVelocity * soldier.Attributes.Speed_Climb;
                    }

                    soldier.Skeleton.RootBone.PositionOffset = new Vector2(0, soldier.Skeleton.RootBone.PositionOffset.Y);
                }
                // Below full down, the move animation plays in reverse for climbing down.
                if (soldier.Input.LeftStick.Y <= 0.95f && soldierClass.AnimationClimb_Move.Active == false)
                {
                    soldierClass.AnimationClimb_Move.Play(true);
                    soldierClass.AnimationClimb_Move.Speed = soldier.Attributes.Speed_Climb;
                    soldierClass.AnimationClimb_Move.Reverse = true;
                }
                else if (soldier.Input.LeftStick.Y > 0.95f && soldierClass.AnimationClimb_Move.Active == true)
                {
                    soldierClass.AnimationClimb_Move.Stop();
                }

                if (_moveType != MoveType.Down)
                {
                    soldier.Skeleton.RootBone.PositionOffset = new Vector2(0, soldier.Skeleton.RootBone.PositionOffset.Y);
                    _moveType = MoveType.Down;
                }
            }
            else
            {
                // Idle with no ladder: bots and local soldiers fall, while other soldiers stay in
                // Climbing.
                if (soldier.IsOnLadder == false)
                {
                    if ((soldier.IsBot == true || soldier.IsLocal == true))
                        return Soldier_State.Falling;
                }

                // Resets the slide animation so the next slide starts from tick 0.
                if (soldierClass.AnimationClimb_Slide.Active == true)
                    soldierClass.AnimationClimb_Slide.Stop();

                if (soldierClass.AnimationClimb_Slide.CurrentTick != 0)
                    soldierClass.AnimationClimb_Slide.SetTick(0);

                soldierClass.AnimationClimb_Move.Play(0f, false);

                soldier.Skeleton.RootBone.PositionOffset = new Vector2(0, soldier.Skeleton.RootBone.PositionOffset.Y);
                _moveType = MoveType.Idle;
            }

            return State;
        }

        /// <summary>
        /// Converts the move animation's tick to a frame by adding half a tick and dividing; frames
        /// 3, 4, 7, 8, 11, 12 and 15 to 17 return false. Example: with 4 ticks per frame, tick 13
        /// gives 13.5 / 4 = 3.375, which is frame 3, so no velocity is added.
        /// </summary>
        bool checkFrame()
        {
            var frame = (int)((soldierClass.AnimationClimb_Move.CurrentTick + 0.5f) / soldierClass.AnimationClimb_Move.TicksPerFrame);

            switch (frame)
            {
                case 3:
                case 4:
                case 7:
                case 8:
                case 11:
                case 12:
                case 15:
                case 16:
                case 17:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Undoes Enter and any slide: brings the weapon back, stops both climb animations and
        /// zeroes the root bone offsets, including the -10 slide shift.
        /// </summary>
        public override void Exit(PState newState)
        {
            soldier.WeaponManager.SelectedWeapon.GetOutClimb();

            if (soldierClass.AnimationClimb_Slide.Active == true)
                soldierClass.AnimationClimb_Slide.Stop();

            if (soldierClass.AnimationClimb_Move.Active == true)
                soldierClass.AnimationClimb_Move.Stop();

            // Sets a 0.4 lockout on the soldier on every exit, whichever state comes next.
            soldier.LadderLockOutTime = 0.4f;
            soldierClass.Skeleton.RootBone.ModifiedPosition = Vector2.Zero;
            soldierClass.Skeleton.RootBone.PositionOffset = Vector2.Zero;

            GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Right, soldier);
            GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Dismount_Ladder, soldier);
        }
    }
}
