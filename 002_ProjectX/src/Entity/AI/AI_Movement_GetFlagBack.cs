/*
 * Movement state that chases the unit's own flag until it is back near its base. It ends,
 * returning None, when the flag is uncarried within 100 units of the base. Otherwise it re-paths
 * to the flag when the path is empty or the flag has moved more than 300 units since the last
 * search. It switches to WalkTo for a direct approach when the found path has at most one node.
 */
using Discord;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay.Soldier;
using System;
using System.Linq;

namespace ProjectX.Entity.AI
{
    public class AI_Movement_GetFlagBack : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private Vector2 LastPosition = Vector2.Zero;
        public AI_Movement_GetFlagBack(AIUnit ai, AIUnitMovementStateMachine stateMachine)
            : base(ai, stateMachine)
        {
            State = AIState.GetFlagBack;
            this._AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            // Clearing the path makes the first Update search for a route.
            AiUnit.Path.Clear();
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public override AIState Update(float Elapsed)
        {
            float dist = Vector2.Distance(AiUnit.MyFlagBase.Position, AiUnit.MyFlag.Position);
            // A flag lying uncarried within 100 units of the base ends the state, whether or not
            // it was brought back.
            if (dist < 100f && AiUnit.MyFlag.Carrier == null)
                return AIState.None;
     

            float dist2 = Vector2.Distance(LastPosition, AiUnit.MyFlag.Position);
            if (AiUnit.Path.Count == 0 || dist2 > 300)
            {
                LastPosition = AiUnit.MyFlag.Position;
                if (AiUnit.FindTarget(AiUnit.MyFlag.Position))
                {
                    if (AiUnit.Path.Count <= 1)
                    {
                        AiUnit.TargetPosition = AiUnit.MyFlag.Position;
                        return AIState.WalkTo;
                    }
                }
            }
            return AIState.GetFlagBack;
        }
    }
}
