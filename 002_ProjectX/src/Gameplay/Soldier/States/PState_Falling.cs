/*
 * Runs the airborne fall: each Update builds downward speed through a ramped modifier, steers
 * horizontal speed toward the stick, drives the jump and lean animations, and on landing picks
 * Jumping, Rolling, Walking or Standing. The fall start height set on entry is compared with the
 * landing height in Exit to apply fall damage and a recovery animation. PredicateVelocity applies
 * the same rules step by step without animations, and the _save_ fields let a top-level prediction
 * put every field back afterwards; other states chain into it with first false, which resets the
 * fields the way Enter does.
 */
using Discord;
using Discord.Particles;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public class PState_Falling : PState
    {
        /// <summary>
        /// Distance beyond minDamageDist over which damage climbs from minDamage to maxDamage.
        /// </summary>
        private readonly float damageFallRange;
        private const float maxDamage = 100f;
        private const float maxDamageDist = 960;
        private const float minDamage = 5.0f;
        private const float minDamageDist = 560f;
        /// <summary>
        /// Y the fall is measured from; set in Enter from the soldier's position or from
        /// RollStartY.
        /// </summary>
        private float _startY;
        /// <summary>
        /// When nonzero, used once as the fall start instead of the current Y, then cleared.
        /// </summary>
        public float RollStartY;
        public float Falltime;
        public bool PlayFallAnimation;

        private float _save_startY;
        private float _save_RollStartY;
        private float _save_Falltime;
        private bool _save_PlayFallAnimation;
        private float _save_jumpTime;

        /// <summary>
        /// Downward speed added each step, with incrementalChange as its growth per step; from zero
        /// they give 0.1, 0.3, 0.6, 1.0, 1.5, then +0.5 per step until velocityModifier reaches
        /// Gravity + maxFallVelocity.
        /// </summary>
        private float velocityModifier = 0.0f;
        private float incrementalChange = 0.0f;

        /// <summary>
        /// Landing jump gate: armed once the jump button is seen released, it stays armed for 0.2
        /// time units counted by jumpTime, then disarms and rearms only if the button is up, so a
        /// press held past that window cannot turn a landing into a jump.
        /// </summary>
        private bool _jumpReset = false;
        private float jumpTime = 0.0f;

        private float _save_velocityModifier = 0.0f;
        private float _save_incrementalChange = 0.0f;
        private bool _save_jumpReset = false;

        public PState_Falling(SoldierClassData p, SoldierStateMachine stateMachine)
            : base(p, stateMachine)
        {
            State = Soldier_State.Falling;

            damageFallRange = 400.0f;
        }

        public override void SaveState()
        {
            _save_startY = _startY;
            _save_RollStartY = RollStartY;
            _save_Falltime = Falltime;
            _save_PlayFallAnimation = PlayFallAnimation;
            _save_velocityModifier = velocityModifier;
            _save_incrementalChange = incrementalChange;
            _save_jumpReset = _jumpReset;
            _save_jumpTime = jumpTime;
        }

        public override void LoadState()
        {
            _startY = _save_startY;
            RollStartY = _save_RollStartY;
            Falltime = _save_Falltime;
            PlayFallAnimation = _save_PlayFallAnimation;
            velocityModifier = _save_velocityModifier;
            incrementalChange = _save_incrementalChange;
            _jumpReset = _save_jumpReset;
            jumpTime = _save_jumpTime;
        }

        public override void Enter()
        {
            //Init
            _startY = RollStartY == 0.0f ? soldier.Position.Y : RollStartY;
            // RollStartY is consumed so it only affects this one fall.
            RollStartY = 0.0f;
            incrementalChange = 0.0f;
            soldierClass.AnimationJump.Speed = 1.0f;
            Falltime = 0.0f;
            velocityModifier = 0;

            PlayFallAnimation = false;
            // An inactive soldier leaves before the jump gate below is reset.
            if (!soldier.Active) return;
            if (stateMachine.LastState.State == Soldier_State.Jumping ||
                stateMachine.LastState.State == Soldier_State.Crouching ||
                stateMachine.LastState.State == Soldier_State.Rolling)
            {
                // Coming out of a roll, the roll's VelocityModifier seeds both the fall speed and
                // its growth, so the speed carries over.
                if (stateMachine.LastState.State == Soldier_State.Rolling)
                {
                    var n = (stateMachine.LastState as PStateRolling);
                    velocityModifier = n.VelocityModifier;
                    incrementalChange = n.VelocityModifier;
                }
                // Plays the jump animation from TotalTicks and sets PlayFallAnimation, which skips
                // the short jump window Update gives a soldier who walked off an edge.
                soldierClass.AnimationJump.Play(soldierClass.AnimationJump.TotalTicks, false);
                PlayFallAnimation = true;
                // Lean forward when moving the way the soldier faces, back when moving against it;
                // with no horizontal input the forward lean stops.
                if (soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Right || soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Left)
                {
                    if (!soldierClass.AnimationJumpForward.Active)
                        soldierClass.AnimationJumpForward.Play(soldierClass.AnimationJumpForward.TotalTicks, true);
                }
                else if (soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Left || soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Right)
                {
                    if (!soldierClass.AnimationJumpBack.Active)
                        soldierClass.AnimationJumpBack.Play(soldierClass.AnimationJumpBack.TotalTicks, true);


                    soldierClass.AnimationJumpForward.Stop();
                }
                else
                {
                    soldierClass.AnimationJumpForward.Stop();
                }
            }

            _jumpReset = false;
            jumpTime = 0.0f;
        }

        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            var cur = soldier.LastVelocity;
            Vector2 start = soldier.Position;
            var change = 0f;

            // Handed over from another state: reset the fields as Enter does, without animations;
            // a top-level call instead snapshots them for restoring at the end.
            if (!first)
            {
                _startY = RollStartY == 0.0f ? soldier.Position.Y : RollStartY;
                RollStartY = 0.0f;
                incrementalChange = 0.0f;
                soldierClass.AnimationJump.Speed = 1.0f;
                Falltime = 0.0f;
                velocityModifier = 0;

                PlayFallAnimation = false;
                if (stateMachine.LastState.State == Soldier_State.Jumping ||
                    stateMachine.LastState.State == Soldier_State.Crouching ||
                    stateMachine.LastState.State == Soldier_State.Rolling)
                {
                    if (stateMachine.LastState.State == Soldier_State.Rolling)
                    {
                        var n = (stateMachine.LastState as PStateRolling);
                        velocityModifier = n.VelocityModifier;
                        incrementalChange = n.VelocityModifier;
                    }
                }

                _jumpReset = false;
                jumpTime = 0.0f;
            }
            else SaveState();
            while (length > 0)
            {
                cur = Vector2.Zero;
                Falltime += elapsedTime;

                // Climbing is not simulated, so the prediction stops on a ladder.
                if (soldier.IsOnLadder)
                {
                    break;
                }

                if (!_jumpReset)
                {
                    if (!soldier.Input.IsJumping)
                        _jumpReset = true;
                }
                else
                {
                    jumpTime += elapsedTime;
                    if (jumpTime > 0.2f)
                    {
                        jumpTime = 0.0f;
                        _jumpReset = false;
                    }
                }

                // Landing hands the rest of length to the state Update would choose, in the same
                // priority order.
                if (soldier.IsOnGround)
                {
                    if (_jumpReset)
                    {
                        if (soldier.Input.IsJumping)
                        {
                            stateMachine.GetState(Soldier_State.Jumping).PredicateVelocity(ref length, elapsedTime, false);
                            break;
                        }
                    }
                    if (soldier.Input.IsRolling)
                    {
                        stateMachine.GetState(Soldier_State.Rolling).PredicateVelocity(ref length, elapsedTime, false);
                        break;
                    }
                    if (soldier.Input.IsAttemptingMoveLeft || soldier.Input.IsAttemptingMoveRight)
                    {
                        stateMachine.GetState(Soldier_State.Walking).PredicateVelocity(ref length, elapsedTime, false);
                        break;
                    }
                    stateMachine.GetState(Soldier_State.Standing).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }
                if (incrementalChange < 0.5f) incrementalChange += 0.1f;
                if (velocityModifier < Settings.Gravity + Settings.maxFallVelocity) velocityModifier += incrementalChange;
                cur.Y += velocityModifier;
                if (soldier.Input.IsAttemptingMoveLeft)
                {
                    // SmoothStep at 0.5 lands halfway, e.g. last X 2 toward 6 gives 4; with no
                    // input the 0.1 amount moves 0.028 of the gap, so X keeps 97.2% of its value.
                    cur.X = MathHelper.SmoothStep(soldier.LastVelocity.X, -Settings.Soldier_FallHorzVelocity, 0.5f);
                }
                else if (soldier.Input.IsAttemptingMoveRight)
                {
                    cur.X = MathHelper.SmoothStep(soldier.LastVelocity.X, Settings.Soldier_FallHorzVelocity, 0.5f);
                }
                else
                {
                    cur.X = MathHelper.SmoothStep(soldier.LastVelocity.X, 0, 0.1f);
                }

                // While firing, horizontal speed is capped at half the walk speed in either
                // direction.
                if (soldier.FireMovePenalty > 0)
                {
                    var maxWalkSpeed = soldier.Attributes.Speed_Walk/2;

                    if (cur.X > maxWalkSpeed) cur.X = maxWalkSpeed;
                    else if (cur.X < -maxWalkSpeed) cur.X = -maxWalkSpeed;
                }


                length = length - elapsedTime;
                soldier.LastVelocity = cur;
                soldier.Velocity = cur;
                soldier.Position += soldier.LastVelocity;

                soldier.Body.PositionMove(soldier.Position);
                soldier.Body.SyncPolygons();

                GlobalShare.CollisionEngine.Update();

                soldier.UpdateIsOnGround();
                soldier.UpdateCollisions();

            }
            // The displacement is taken before fields are restored; LoadState only resets this
            // state's fields and does not move the soldier.
            cur = soldier.Position - start;
            if (first)
                LoadState();
            return cur;
        }

        public override Soldier_State Update(float elapsedTime)
        {
            Falltime += elapsedTime;

            if (soldier.IsOnLadder)
            {
                return Soldier_State.Climbing;
            }


            if (!_jumpReset)
            {
                if (!soldier.Input.IsJumping)
                    _jumpReset = true;
            }
            else
            {
                jumpTime += elapsedTime;
                if (jumpTime > 0.2f)
                {
                    jumpTime = 0.0f;
                    _jumpReset = false;
                }
            }

            // Landing order matters: an armed jump press wins, then roll, then any horizontal
            // input walks, otherwise stand.
            if (soldier.IsOnGround)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Left, soldier);
                if (_jumpReset)
                {
                    if (soldier.Input.IsJumping)
                        return Soldier_State.Jumping;
                }

                if (soldier.Input.IsRolling)
                    return Soldier_State.Rolling;

                if (soldier.Input.IsAttemptingMoveLeft || soldier.Input.IsAttemptingMoveRight)
                    return Soldier_State.Walking;

                return Soldier_State.Standing;

            }
            else
            {
                // During the first 0.05 time units of a fall without PlayFallAnimation, pressing
                // jump still starts a jump; after that, or when PlayFallAnimation is set, the jump
                // animation is played from TotalTicks instead.
                if (Falltime > 0.05f || PlayFallAnimation)
                {
                    soldierClass.AnimationJump.Play(soldierClass.AnimationJump.TotalTicks, false);
                }
                else
                {
                    if (soldier.Input.IsJumping)
                        return Soldier_State.Jumping;
                }


                if (incrementalChange < 0.5f) incrementalChange += 0.1f;
                if (velocityModifier < Settings.Gravity + Settings.maxFallVelocity) velocityModifier += incrementalChange;
                // Added on top of whatever Y velocity the soldier already carries this frame.
                soldier.Velocity.Y += velocityModifier;

                if (soldier.Input.IsAttemptingMoveLeft)
                {
                    soldier.Velocity.X = MathHelper.SmoothStep(soldier.LastVelocity.X, -Settings.Soldier_FallHorzVelocity,
                        0.5f);
                }
                else if (soldier.Input.IsAttemptingMoveRight)
                {
                    soldier.Velocity.X = MathHelper.SmoothStep(soldier.LastVelocity.X, Settings.Soldier_FallHorzVelocity,
                        0.5f);
                }
                else
                {
                    soldier.Velocity.X = MathHelper.SmoothStep(soldier.LastVelocity.X, 0, 0.1f);
                }


                if (soldier.FireMovePenalty > 0)
                {
                    var maxWalkSpeed = soldier.Attributes.Speed_Walk/2;

                    if (soldier.Velocity.X > maxWalkSpeed) soldier.Velocity.X = maxWalkSpeed;
                    else if (soldier.Velocity.X < -maxWalkSpeed) soldier.Velocity.X = -maxWalkSpeed;
                }

                // Lean animations only play in the first 0.4 time units of the fall.
                if (Falltime > 0.4f)
                {
                    if (soldierClass.AnimationJumpForward.Active)
                    {
                        soldierClass.AnimationJumpForward.Stop();
                        soldierClass.AnimationJumpBack.Stop();
                    }
                }
                else
                {
                    if (soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Right || soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Left)
                    {
                        if (!soldierClass.AnimationJumpForward.Active)
                        {
                            // Starts the lean partway according to elapsed fall time; e.g.
                            // Falltime 0.1 and 20 ticks give t = 5, so Play receives 15.
                            var t = Falltime / 0.4f * soldierClass.AnimationJumpForward.TotalTicks;
                            soldierClass.AnimationJumpForward.Play(soldierClass.AnimationJumpForward.TotalTicks - t, true);
                        }
                        soldierClass.AnimationJumpBack.Stop();
                        soldierClass.AnimationJumpBack.SetTick(0);
                    }
                    else if (soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Left || soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Right)
                    {
                        var t = Falltime / 0.4f * soldierClass.AnimationJumpBack.TotalTicks;
                        soldierClass.AnimationJumpBack.Play(soldierClass.AnimationJumpBack.TotalTicks - t, true);
                        soldierClass.AnimationJumpForward.Stop();
                        soldierClass.AnimationJumpForward.SetTick(0);
                    }
                    else
                    {
                        soldierClass.AnimationJumpForward.Stop();
                        soldierClass.AnimationJumpBack.Stop();
                    }
                }
                return State;
            }


        }

        public override void Exit(PState newState)
        {
            // Falls of 0.2 time units or less, and any fall ending on a ladder, produce no damage,
            // recovery or landing effects.
            if (Falltime > 0.2f)
            {

                if (newState.State != Soldier_State.Climbing)
                {
                    // Y grows downward, so range is the distance fallen; e.g. range 760 gives
                    // damageRange 200, amount 0.5 and 52.5 damage, and since Lerp does not clamp,
                    // falls past 960 deal more than maxDamage.
                    var range = soldier.Position.Y - _startY;
                    if (range > minDamageDist)
                    {
                        var damageRange = range - minDamageDist;
                        var totalDamage = MathHelper.Lerp(minDamage, maxDamage, damageRange / damageFallRange);
                        soldier.Damage(soldier, DamageType.Fall, totalDamage);
                    }
                    // The recovery animation position scales with the drop: a 280 fall passes half
                    // of TotalTicks.
                    var falltime = (range / minDamageDist) * soldierClass.AnimationFall_Recover.TotalTicks;

                    soldierClass.AnimationFall_Recover.Play(falltime, true);
                }

                if (newState.State != Soldier_State.Climbing)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Land, soldier);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Jump_Dust, soldier.GroundPoint);
                }
            }
            // Lean animations are stopped on every exit.
            soldierClass.AnimationJumpForward.Stop();
            soldierClass.AnimationJumpBack.Stop();
        }


    }
}
