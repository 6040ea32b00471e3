/*
 * Movement state that carries the enemy flag back to the unit's own base. It returns to GetFlag as
 * soon as the unit no longer carries the flag. Otherwise, whenever the path is empty, it allows
 * path finding and searches for a route to the base, switching to WalkTo when the search succeeds
 * with an empty path.
 */
using Discord;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Entity.AI
{
    public class AI_Movement_TakeFlagHome : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private Vector2 LastPosition = Vector2.Zero;
        public AI_Movement_TakeFlagHome(AIUnit ai, AIUnitMovementStateMachine stateMachine)
            : base(ai, stateMachine)
        {
            State = AIState.TakeFlagHome;
            this._AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            AiUnit.Path.Clear();
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public override AIState Update(float Elapsed)
        {
            AiUnit.IsTryingToMove = true;

            if (AiUnit.EnemyFlag.Carrier != AiUnit)
            {
                return AIState.GetFlag;
            }
            else
            {
                if (AiUnit.Path.Count == 0)
                {
                    // Set before every search while the unit carries the flag, whatever its
                    // earlier value.
                    AiUnit.AllowedPathFinds = true;
                    if (AiUnit.FindTarget(AiUnit.MyFlagBase.Position))
                    {
                        if (AiUnit.Path.Count == 0)
                        {
                            AiUnit.TargetPosition = AiUnit.MyFlagBase.Position;
                            return AIState.WalkTo;
                        }
                        return AIState.TakeFlagHome;
                    }
                }
                // A failed search leaves the path empty, so the search repeats on the next update.
                return AIState.TakeFlagHome;
            }
        }
    }
}
