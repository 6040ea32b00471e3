/*
 * Base for one bot AI state, holding its unit, state machine and State value. It provides Enter, a
 * per-frame Update that returns an AIState, and an Exit that receives the next state.
 */
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Entity.AI
{
    public abstract class AIStateMethod
    {
        public AIUnit AiUnit;
        public AIState State;
        public IAIStatemachine stateMachine;
        public abstract void Enter();
        public abstract AIState Update(float Elapsed);
        public abstract void Exit(AIStateMethod newState);

        public AIStateMethod(AIUnit ai, IAIStatemachine stateMachine)
        {
            this.AiUnit = ai;
            this.stateMachine = stateMachine;
        }
    }
}
