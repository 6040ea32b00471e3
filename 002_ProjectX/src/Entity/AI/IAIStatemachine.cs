/*
 * Contract for a bot state machine that keeps current and previous state methods and switches by
 * enum or by method.
 */
namespace ProjectX.Entity.AI
{
    public interface IAIStatemachine
    {
        AIStateMethod CurrentState { get; set; }
        AIStateMethod LastState { get; set; }

        void Update(float Elapsed);
        void ChangeState(AIState state);
        void ChangeState(AIStateMethod newState);
        AIStateMethod GetState(AIState state);
    }
}
