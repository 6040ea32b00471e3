/*
 * Movement state that takes an AI unit to the pack in AiUnit.TargetPack. The pack position is
 * captured on Enter, and if the pack later disappears, is disabled or moves, the state gives up.
 * It paths to the stored position and switches to WalkTo when a search succeeds with an empty
 * path.
 */
using Discord;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Entity.AI
{
    public class AI_Movement_GetPack : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private Vector2 LastPosition = Vector2.Zero;
        private Vector2 packLocation = new Vector2();
        public AI_Movement_GetPack(AIUnit ai, AIUnitMovementStateMachine stateMachine)
            : base(ai, stateMachine)
        {
            State = AIState.GetPack;
            this._AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            if (AiUnit.TargetPack != null && AiUnit.TargetPack.Enabled)
                packLocation = AiUnit.TargetPack.Position;

            AiUnit.Path.Clear();
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        /// <summary>
        /// Returns the previous state, or None when that was GetPack itself, so the machine does
        /// not re-enter this state.
        /// </summary>
        private AIState LastState()
        {            
            if (stateMachine.LastState.State == this.State)
                return AIState.None;
            else
            {
                return stateMachine.LastState.State;
            }
        }

        public override AIState Update(float Elapsed)
        {
            // Compares against the position captured on Enter; if no enabled pack existed then,
            // packLocation keeps its earlier value.
            if (AiUnit.TargetPack == null || !AiUnit.TargetPack.Enabled || AiUnit.TargetPack.Position != packLocation)            
                return LastState();
            

            if (AiUnit.Path.Count == 0)
            {
                if (AiUnit.FindTarget(packLocation))
                {
                    // A successful search with no nodes is treated as close enough to walk
                    // straight to the pack.
                    if (AiUnit.Path.Count == 0)
                    {
                        AiUnit.TargetPosition = packLocation;
                        return AIState.WalkTo;
                    }
                }
            }
            return AIState.GetPack;
        }
    }
}
