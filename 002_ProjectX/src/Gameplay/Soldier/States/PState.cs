/*
 * Base for the soldier's movement states: each subclass tags itself with a Soldier_State, is
 * driven through Enter, per-frame Update and Exit, and can simulate its own movement ahead of time
 * through PredicateVelocity.
 */
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public abstract class PState
    {
        #region Init

        public Soldier_State State;
        public SoldierClassData soldierClass;
        public Gameplay.Soldier.Soldier soldier;
        public SoldierStateMachine stateMachine;

        #endregion

        #region Abstract Methods

        public abstract void SaveState();
        public abstract void LoadState();

        /// <summary>
        /// Moving states step while length is positive, subtracting elapsedTime each step, and
        /// return the position change; first marks a top-level call rather than one handed over
        /// from another state.
        /// </summary>
        public abstract Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first);

        public abstract void Enter();
        public abstract Soldier_State Update(float elapsedTime);
        public abstract void Exit(PState newState);

        #endregion

        #region Basic Methods

        /// <summary>
        /// Base class initialization
        /// </summary>
        public PState(SoldierClassData s, SoldierStateMachine stateMachine)
        {
            soldierClass = s;
            this.soldier = s.Soldier;
            this.stateMachine = stateMachine;
        }

        #endregion
    }
}
