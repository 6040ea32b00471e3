/*
 * Runs the rising part of a jump: Enter sets an upward speed of -18 and boosts horizontal speed,
 * and each Update adds a shrinking gravity step until the vertical speed reaches zero, the head
 * hits something or the soldier lands, each of which switches to Falling, while a ladder switches
 * to Climbing. Releasing the jump button cuts the rise short. PredicateVelocity simulates the same
 * rise step by step and hands over to the Falling prediction at the same points, restoring its own
 * fields through the _save_ copies when called first.
 */
using Discord.SkeletalAnimation;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public class PState_Jumping : PState
    {
        /// <summary>
        /// Vertical speed; negative is upward.
        /// </summary>
        private float _velocityY;
        /// <summary>
        /// Time since the jump began; landing is only checked once it exceeds 0.2.
        /// </summary>
        private float _jumpTime;
        /// <summary>
        /// Set for jumps from a ladder pop; such jumps ignore the early-release cut.
        /// </summary>
        private bool _ladderJump;

        private float _save_velocityY;
        private float _save_jumpTime;
        private bool _save_ladderJump;

        /// <summary>
        /// Added to _velocityY each step; Enter starts it at 0.9 and each step lowers it by 0.01
        /// while it is above 0.3.
        /// </summary>
        private float _decrementY = 0.7f;
        private float _save_decrementY = 0.7f;

        public PState_Jumping(SoldierClassData p, SoldierStateMachine stateMachine)
            : base(p, stateMachine)
        {
            State = Soldier_State.Jumping;
        }

        public override void SaveState()
        {
            _save_decrementY = _decrementY;

            _save_velocityY = _velocityY;
            _save_jumpTime = _jumpTime;
            _save_ladderJump = _ladderJump;
        }

        public override void LoadState()
        {
            _decrementY = _save_decrementY;

            _velocityY = _save_velocityY;
            _jumpTime = _save_jumpTime;
            _ladderJump = _save_ladderJump;
        }

        public override void Enter()
        {
            _ladderJump = false;
            // The ladder pop request is consumed here, so it applies to one jump only.
            if (soldier.DoLadderPop)
            {
                _ladderJump = true;
                soldier.DoLadderPop = false;
            }
            // Jump sounds and the animation restart only for a take-off from the ground.
            if (soldier.IsOnGround)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Jump, soldier);
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Left, soldier);

                soldierClass.AnimationJump.SetTick(0);
                soldierClass.AnimationJump.Play(true);
            }


            soldier.Velocity = soldier.LastVelocity;
            // A small nonzero horizontal speed is raised to Soldier_JumpHorzVelocity in its own
            // direction, while zero or faster speeds are kept; e.g. with 3, a last X of 1 becomes
            // 3, -1 becomes -3, and 5 stays 5.
            if (soldier.Velocity.X < 0 && soldier.Velocity.X > -Settings.Soldier_JumpHorzVelocity) soldier.Velocity.X = -Settings.Soldier_JumpHorzVelocity;
            else if (soldier.Velocity.X > 0 && soldier.Velocity.X < Settings.Soldier_JumpHorzVelocity) soldier.Velocity.X = Settings.Soldier_JumpHorzVelocity;
            else soldier.Velocity.X = soldier.LastVelocity.X;
            _decrementY = 0.9f;
            // Trace: -18 + 0.89 = -17.11, then + 0.88 = -16.23, so the rise slows a little more
            // each step.
            _velocityY = -18.0f;
            _jumpTime = 0.0f;
        }


        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            var cur = soldier.LastVelocity;
            var change = 0f;
            Vector2 start = soldier.Position;
            if (!first)
            {
                // Handed over from another state: set up as Enter does, without sound or
                // animation, and also consume DoLadderPop.
                _ladderJump = false;
                if (soldier.DoLadderPop)
                {
                    _ladderJump = true;
                    soldier.DoLadderPop = false;
                }

                soldier.Velocity = soldier.LastVelocity;
                if (soldier.Velocity.X < 0 && soldier.Velocity.X > -Settings.Soldier_JumpHorzVelocity) soldier.Velocity.X = -Settings.Soldier_JumpHorzVelocity;
                else if (soldier.Velocity.X > 0 && soldier.Velocity.X < Settings.Soldier_JumpHorzVelocity) soldier.Velocity.X = Settings.Soldier_JumpHorzVelocity;
                else soldier.Velocity.X = soldier.LastVelocity.X;
                _decrementY = 0.9f;
                _velocityY = -18.0f;
                _jumpTime = 0.0f;
            }
            else
                SaveState();
            while (length > 0)
            {
                cur = Vector2.Zero;
                _jumpTime += elapsedTime;

                // Head contact ends the rise; the rest of length goes to the Falling prediction.
                if (soldier.IsHeadTouching())
                {
                    stateMachine.GetState(Soldier_State.Falling).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }
                if (soldier.IsOnLadder)
                {
                    break;
                }
                // As in Update, an early release zeroes the speed, which then ends the rise below.
                if (!_ladderJump && !soldier.Input.IsJumping)
                    if (_velocityY > -12f)
                        _velocityY = 0.0f;

                cur.X = soldier.LastVelocity.X;

                if (_decrementY > 0.3f)
                { _decrementY -= 0.01f; }
                if (_jumpTime > 0.2f)
                {
                    if (soldier.IsOnGround)
                    {
                        stateMachine.GetState(Soldier_State.Falling).PredicateVelocity(ref length, elapsedTime, false);
                        break;
                    }
                }

                _velocityY += _decrementY;
                if (_velocityY >= 0)
                {
                    stateMachine.GetState(Soldier_State.Falling).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }

                // Unlike Falling's easing, horizontal speed follows the stick directly.
                if (soldier.FireMovePenalty > 0)
                    cur.X = soldier.Input.LeftStick.X*(soldier.Attributes.Speed_Walk/2);
                else
                    cur.X = soldier.Input.LeftStick.X*soldier.Attributes.Speed_Run;

                cur.Y += _velocityY;

                length = length - elapsedTime;
                soldier.LastVelocity = cur;
                soldier.Velocity = cur;

                soldier.Position += soldier.LastVelocity;
                soldier.UpdateCollisions();
                soldier.Body.PositionMove(soldier.Position);
                soldier.Body.SyncPolygons();
                soldier.UpdateIsOnGround();

                GlobalShare.CollisionEngine.Update();

            }
            // Fields are put back only for a top-level call; the displacement covers any chained
            // states too.
            if (first) LoadState();
            cur = soldier.Position - start;
            return cur;
        }

        public override Soldier_State Update(float elapsedTime)
        {
            _jumpTime += elapsedTime;

            if (soldier.IsHeadTouching())
            {
                return Soldier_State.Falling;
            }
            if (soldier.IsOnLadder)
            {
                return Soldier_State.Climbing;
            }

            // Once the rise has slowed past -12, releasing jump sets the speed to 0 so the check
            // below ends the jump; before that the jump keeps rising, which gives a minimum
            // height. Ladder jumps skip this.
            if (!_ladderJump && !soldier.Input.IsJumping)
                if (_velocityY > -12f)
                    _velocityY = 0.0f;

            // Keeps the previous horizontal speed if one of the returns below fires; otherwise it
            // is replaced by the stick-based speed.
            soldier.Velocity.X = soldier.LastVelocity.X;

            if (_decrementY > 0.3f)
            { _decrementY -= 0.01f; }
            if (_jumpTime > 0.2f)
            {
                if (soldier.IsOnGround) return Soldier_State.Falling;
            }

            _velocityY += _decrementY;
            // Reaching zero or downward speed hands over to Falling.
            if (_velocityY >= 0) return Soldier_State.Falling;
            else
            {
                // Firing limits horizontal speed to half the walk speed; otherwise the stick
                // scales the run speed.
                if (soldier.FireMovePenalty > 0) soldier.Velocity.X = soldier.Input.LeftStick.X * (soldier.Attributes.Speed_Walk / 2);
                else soldier.Velocity.X = soldier.Input.LeftStick.X * soldier.Attributes.Speed_Run;

                if (!soldierClass.AnimationJump.Active)
                {
                    soldierClass.AnimationJump.Play(soldierClass.AnimationJump.TotalTicks, false);
                }

                // Forward lean when moving the way the soldier faces, back lean when moving
                // against it.
                if (soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Right || soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Left)
                {
                    if (!soldierClass.AnimationJumpForward.Active) soldierClass.AnimationJumpForward.Play(soldierClass.AnimationJumpForward.TotalTicks, true);
                    soldierClass.AnimationJumpBack.Stop();
                }
                else if (soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Left || soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Right)
                {
                    if (!soldierClass.AnimationJumpBack.Active) soldierClass.AnimationJumpBack.Play(soldierClass.AnimationJumpBack.TotalTicks, true);
                    soldierClass.AnimationJumpForward.Stop();
                }
                else
                {
                    soldierClass.AnimationJumpForward.Stop();
                }
                soldier.Velocity.Y += _velocityY;

                return State;
            }
        }

        public override void Exit(PState newState)
        {
            // Clears root bone offsets the jump animations may have applied.
            soldierClass.Skeleton.RootBone.ModifiedPosition = Vector2.Zero;
            soldierClass.Skeleton.RootBone.PositionOffset = Vector2.Zero;
        }
    }
}
