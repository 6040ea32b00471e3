using Discord.Collisions;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    /// <summary>
    /// Idle state that only watches for transitions; it never moves the soldier by itself.
    /// </summary>
    public class PState_Standing : PState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PState_Standing"/> class.
        /// </summary>
        /// <param name="p">P.</param>
        /// <param name="stateMachine">State machine.</param>
        public PState_Standing(SoldierClassData p, SoldierStateMachine stateMachine) : base(p, stateMachine) { State = Soldier_State.Standing; }
        /// <summary>
        /// Enter this state.
        /// </summary>
        public override void Enter()
        {
        }
        /// <summary>
        /// Update the specified elapsedTime.
        /// </summary>
        /// <param name="elapsedTime">Elapsed time.</param>
        public override Soldier_State Update(float elapsedTime)
        {
            // If the fall-recover animation stopped part way, it is played back in reverse so the
            // pose blends back out.
            if (!soldierClass.AnimationFall_Recover.Active && soldierClass.AnimationFall_Recover.CurrentTick > 0)
                soldierClass.AnimationFall_Recover.PlayReverse(soldierClass.AnimationFall_Recover.CurrentTick);
            // Only local and bot soldiers leave this state by falling, because other soldiers
            // follow their states from elsewhere. The order of checks sets priority: falling
            // first, then crouch, jump and walk.
            if (!soldier.IsOnGround && (soldier.IsLocal || soldier.IsBot))
                return Soldier_State.Falling;
            else if (soldier.Input.IsCrouching)
                return Soldier_State.Crouching;
            else if (soldier.CanJump)
                return Soldier_State.Jumping;
            else if (soldier.Input.IsAttemptingMoveLeft || soldier.Input.IsAttemptingMoveRight)
                return Soldier_State.Walking;

            return State;
        }
        /// <summary>
        /// Exit the specified state.
        /// </summary>
        /// <param name="newState">State.</param>
        public override void Exit(PState newState)
        {
        }

        /// <summary>
        /// Saves the state.
        /// </summary>
        public override void SaveState() { }
        /// <summary>
        /// Loads the state.
        /// </summary>
        public override void LoadState() { }
        /// <summary>
        /// Predicateds the velocity.
        /// </summary>
        /// <returns>The velocity.</returns>
        /// <param name="elapsedTime">Elapsed time.</param>
        /// <param name="first">If set to <c>true</c> first.</param>
        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            // A standing soldier predicts no movement.
            return Vector2.Zero;
        }
    }
}
