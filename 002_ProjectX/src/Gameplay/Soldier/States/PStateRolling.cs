/*
 * Drives a soldier's roll. Enter picks the roll direction, resets roll speed and fall terms,
 * starts the roll animation and moves two hitbox vertices down by 35; Exit moves them back and
 * clears the root bone offsets. While the roll animation plays, Update pushes velocity each tick,
 * and once it stops Update picks the next state. PredicateVelocity runs the same physics step by
 * step through the collision engine to estimate displacement. SaveState and LoadState around that
 * run put the roll's own fields back to their values from before the simulation.
 */
using Discord.Collisions;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    /// <summary>
    /// Pstate rolling.
    /// </summary>
    public class PStateRolling : PState
    {
        #region Predicted members
        /// <summary>
        /// Y position when the roll began; passed to the falling state if the roll ends in the air.
        /// </summary>
        float _startY;
        float _save_startY;
        /// <summary>
        /// True when the roll runs against the facing direction, which flips the X sign and plays
        /// the animation backwards.
        /// </summary>
        bool _reversePlay = false;
        /// <summary>
        /// Horizontal speed applied each step; it only decreases during a roll, by .05 per grounded
        /// step and .1 per airborne step.
        /// </summary>
        float _rollSpeed;
        /// <summary>
        /// Per-step growth of VelocityModifier while airborne; climbs by .1 each step until it
        /// reaches about .5, and is reset to 0 on the ground.
        /// </summary>
        float _incrementalChange = 0;
        /// <summary>
        /// Accumulated downward speed added to Y while airborne; after the first airborne steps it
        /// goes .1, .3, .6, 1.0, 1.5, then grows by about .5 per step.
        /// </summary>
        public float VelocityModifier = 0;
        #endregion

        #region Predicted Member Storage
        /// <summary>
        /// Snapshot copies of the roll fields, filled by SaveState and read back by LoadState.
        /// </summary>
        bool save_reversePlay = false;
        float save_incrementalChange = 0;
        public float saveVelocityModifier = 0;
        float save_rollSpeed;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PStateRolling"/> class.
        /// </summary>
        /// <param name="p"> Soldier class data.</param>
        /// <param name="stateMachine">State machine.</param>
        public PStateRolling(SoldierClassData p, SoldierStateMachine stateMachine) : base(p, stateMachine)
        {
            State = Soldier_State.Rolling;
        }
        /// <summary>
        /// Saves the state.
        /// </summary>
        public override void SaveState()
        {
            // Copies every roll field that PredicateVelocity changes, so LoadState can undo the
            // simulation.
            _save_startY = _startY;
            save_reversePlay = _reversePlay;
            save_incrementalChange = _incrementalChange;
            saveVelocityModifier = VelocityModifier;
            save_rollSpeed = _rollSpeed;
        }
        /// <summary>
        /// Loads the state.
        /// </summary>
        public override void LoadState()
        {
            // Restores the fields copied in SaveState; the soldier's own position and velocity are
            // not part of this snapshot.
            _startY = _save_startY;
            _reversePlay = save_reversePlay;
            _incrementalChange = save_incrementalChange;
            VelocityModifier = saveVelocityModifier;
            _rollSpeed = save_rollSpeed;
        }
        /// <summary>
        /// Predicateds the velocity.
        /// </summary>
        /// <returns>The velocity.</returns>
        /// <param name="elapsedTime">Elapsed time.</param>
        /// <param name="first">If set to <c>true</c> first.</param>
        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            // Snapshot first, because the loop below changes the roll fields just as Update would.
            SaveState();


            Vector2 currentVelocity = Vector2.Zero;
            float time = 0;
            // The return value is the net move from this position, which includes any collision
            // correction.
            Vector2 posBefore = soldier.Position;

            // Each pass simulates one elapsedTime step and subtracts it from the caller's length;
            // the loop ends once length is used up, so the caller sees a value of zero or less.
            while (length > 0)
            {
                currentVelocity = Vector2.Zero;


                // The same airborne and grounded rules as Update, except that velocity starts from
                // zero each step instead of adding onto the soldier's velocity.
                if (!soldier.IsOnGround)
                {
                    if (_incrementalChange < .5f)
                        _incrementalChange += .1f;
                    // The cap check runs before the add, so VelocityModifier can go past Gravity +
                    // maxFallVelocity by one increment.
                    if (VelocityModifier < Settings.Gravity + Settings.maxFallVelocity)
                        VelocityModifier += _incrementalChange;
                    currentVelocity.Y += VelocityModifier;

                    _rollSpeed -= .1f;
                }
                else
                {
                    VelocityModifier = 0;
                    _incrementalChange = 0;
                    _rollSpeed -= .05f;
                }

                // Facing left normally moves toward negative X; a reversed roll flips the sign, so
                // a reversed roll facing left moves right.
                if (soldier.FacingDirection == Facing.Left)
                {
                    if (_reversePlay)
                    {
                        currentVelocity.X += _rollSpeed;
                    }
                    else
                        currentVelocity.X -= _rollSpeed;
                }
                else
                {
                    if (_reversePlay)
                        currentVelocity.X -= _rollSpeed;
                    else
                    {
                        currentVelocity.X += _rollSpeed;
                    }
                }

                // While the fire penalty is active, horizontal speed is clamped to plus or minus
                // half the walk speed, for example to 1.5 either way if Speed_Walk is 3.
                if (soldier.FireMovePenalty > 0)
                {
                    float move = (soldier.Attributes.Speed_Walk / 2);

                    if (currentVelocity.X > move)
                        currentVelocity.X = move;
                    else if (currentVelocity.X < -move)
                        currentVelocity.X = -move;
                }
                length -= elapsedTime;
                soldier.LastVelocity = currentVelocity;
                soldier.Velocity = currentVelocity;
                // Move by the step velocity, then resolve collisions and sync the body before
                // ground is checked again, so the next step's airborne branch sees the corrected
                // position.
                soldier.Position += soldier.LastVelocity;
                soldier.UpdateCollisions();
                soldier.Body.PositionMove(soldier.Position);
                soldier.Body.SyncPolygons();
                soldier.UpdateIsOnGround();



                // Advances the shared collision engine once per simulated step, so bodies stay in
                // sync with the moved soldier.
                GlobalShare.CollisionEngine.Update();


            }
            // Net displacement over all steps, measured after collisions.
            currentVelocity = soldier.Position - posBefore;
            // Roll fields go back to their pre-simulation values so the real Update goes on from
            // where it was.
            LoadState();
            return currentVelocity;
        }
        /// <summary>
        /// Enter this state.
        /// </summary>
        public override void Enter()
        {
            VelocityModifier = 0;
            // Each roll starts at the configured speed and then decays in Update.
            _rollSpeed = Settings.Soldier_RollSpeed;
            _incrementalChange = 0;
            // Stored so a roll that ends in the air can hand its start height to the falling
            // state.
            _startY = soldier.Position.Y;

            // The roll is reversed when the held direction opposes the facing, e.g. facing right
            // while holding left.
            if ((soldierClass.Soldier.Input.IsAttemptingMoveRight && soldier.FacingDirection == Facing.Left) ||
                (soldierClass.Soldier.Input.IsAttemptingMoveLeft && soldier.FacingDirection == Facing.Right))
                _reversePlay = true;
            else
            {
                _reversePlay = false;
            }
            soldierClass.AnimationRoll.Play(false);

            // A reversed roll plays backwards from its last tick; a forward roll starts from tick
            // 0.
            soldierClass.AnimationRoll.Reverse = _reversePlay;
            if (_reversePlay)
            {
                soldierClass.AnimationRoll.SetTick(soldierClass.AnimationRoll.TotalTicks);
            }
            else
            {
                soldierClass.AnimationRoll.SetTick(0);
            }
            // Adds 35 to the Y of the first two vertices of polygon 0; Exit subtracts the same 35,
            // so each Enter must be paired with exactly one Exit or the hitbox drifts.
            soldier.Body.Polygons[0].Vertices[0] = new Vector2(soldier.Body.Polygons[0].Vertices[0].X, soldier.Body.Polygons[0].Vertices[0].Y + 35);
            soldier.Body.Polygons[0].Vertices[1] = new Vector2(soldier.Body.Polygons[0].Vertices[1].X, soldier.Body.Polygons[0].Vertices[1].Y + 35);
        }
        /// <summary>
        /// Update the specified elapsedTime.
        /// </summary>
        /// <param name="elapsedTime">Elapsed time.</param>
        public override Soldier_State Update(float elapsedTime)
        {
            // The roll lasts exactly as long as its animation is active; physics only runs while
            // it plays.
            if (!soldierClass.AnimationRoll.Active)
            {
                if (!soldier.IsOnGround)
                {
                    // Handing the roll's start height to the falling state before returning
                    // Falling gives that state this value when it takes over.
                    PState_Falling falling = (PState_Falling)stateMachine.GetState(Soldier_State.Falling);
                    falling.RollStartY = _startY;
                    return Soldier_State.Falling;
                }
                else
                {
                    // On landing the priority is jump, then walk if a direction is held, otherwise
                    // stand.
                    if (soldier.Input.IsJumping)
                        return Soldier_State.Jumping;
                    else if (soldier.Input.IsAttemptingMoveLeft || soldier.Input.IsAttemptingMoveRight)
                        return Soldier_State.Walking;
                    else { return Soldier_State.Standing; }
                }

            }
            else
            {
                // Velocity is added onto the soldier's current Velocity here, whereas
                // PredicateVelocity starts each step from zero.
                if (!soldier.IsOnGround)
                {
                    if (_incrementalChange < .5f)
                        _incrementalChange += .1f;
                    if (VelocityModifier < Settings.Gravity + Settings.maxFallVelocity)
                        VelocityModifier += _incrementalChange;
                    soldier.Velocity.Y += VelocityModifier;

                    _rollSpeed -= .1f;
                }
                else
                {
                    VelocityModifier = 0;
                    _incrementalChange = 0;
                    _rollSpeed -= .05f;
                }

                // Same direction rule as the prediction: facing decides the sign, and a reversed
                // roll flips it.
                if (soldier.FacingDirection == Facing.Left)
                {
                    if (_reversePlay)
                    {
                        soldier.Velocity.X += _rollSpeed;
                    }
                    else
                        soldier.Velocity.X -= _rollSpeed;
                }
                else
                {
                    if (_reversePlay)
                        soldier.Velocity.X -= _rollSpeed;
                    else
                    {
                        soldier.Velocity.X += _rollSpeed;
                    }
                }

                // The fire penalty clamp is applied after the roll speed has been added.
                if (soldier.FireMovePenalty > 0)
                {
                    float move = (soldier.Attributes.Speed_Walk / 2);

                    if (soldier.Velocity.X > move)
                        soldier.Velocity.X = move;
                    else if (soldier.Velocity.X < -move)
                        soldier.Velocity.X = -move;
                }

                // Stays in the rolling state while the animation still plays.
                return State;
            }
        }
        /// <summary>
        /// Exit the specified state.
        /// </summary>
        /// <param name="newstate">State.</param>
        public override void Exit(PState newstate)
        {
            // Stops the roll animation and clears the root bone offsets so the next state starts
            // with the skeleton at rest.
            soldierClass.AnimationRoll.Stop();
            soldierClass.Skeleton.RootBone.ModifiedPosition = Vector2.Zero;
            soldierClass.Skeleton.RootBone.PositionOffset = Vector2.Zero;
            // Undoes the +35 vertex shift made in Enter.
            soldier.Body.Polygons[0].Vertices[0] = new Vector2(soldier.Body.Polygons[0].Vertices[0].X, soldier.Body.Polygons[0].Vertices[0].Y - 35);
            soldier.Body.Polygons[0].Vertices[1] = new Vector2(soldier.Body.Polygons[0].Vertices[1].X, soldier.Body.Polygons[0].Vertices[1].Y - 35);
        }
    }
}
