/*
 * Movement state that takes an AI unit to the enemy flag. It switches to TakeFlagHome once the
 * unit carries that flag, and to Combat after seeing an enemy for more than a second or at under
 * half the vision range. While the flag is on the ground and the path is empty, it first routes
 * through one random node. After that it paths to the flag, re-pathing only when the path runs out
 * or the flag has moved more than 400 units.
 */
using Discord;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Entity.AI
{
    public class AI_Movement_GetFlag : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private float timeOfSeeing;
        /// <summary>
        /// Whether the random detour phase is over; cleared on Enter and Exit so each visit gets
        /// one attempt.
        /// </summary>
        private bool strategicB = false;
        private Vector2 LastPosition = Vector2.Zero;
        public AI_Movement_GetFlag(AIUnit ai, AIUnitMovementStateMachine stateMachine)
            : base(ai, stateMachine)
        {
            State = AIState.GetFlag;
            this._AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            AiUnit.Path.Clear();
            strategicB = false;
        }

        public override void Exit(AIStateMethod newState)
        {
            strategicB = false;
        }

        public override AIState Update(float Elapsed)
        {
            AiUnit.IsTryingToMove = true;
                      
            if (AiUnit.EnemyFlag.Carrier == AiUnit)
            {
                return AIState.TakeFlagHome;
            }
            else
            {
                if (AiUnit.RayHit && AiUnit.StateMachine.CurrentState.State != Soldier_State.Falling)
                {
                    // Seconds of continuous sighting; reset whenever the ray misses or the unit is
                    // falling.
                    timeOfSeeing += Elapsed;
                    if (timeOfSeeing > 1f || AiUnit.DistanceToEnemy < AiUnit.VisionModifier/2f)
                    {
                        timeOfSeeing = 0;
                        return AIState.Combat;
                    }
                }
                else
                {
                    timeOfSeeing = 0;
                }

                // The detour is tried only while nobody carries the flag; if GetRandomNode fails,
                // strategicB stays false and it is tried again next update.
                if (AiUnit.Path.Count == 0 && (AiUnit.EnemyFlag.Carrier == null) && !strategicB)
                {
                    // Recording the flag position here means the unit paths to the flag only once
                    // the path empties or the flag moves over 400 units.
                    LastPosition = AiUnit.EnemyFlag.Position;
                    if(AiUnit.GetRandomNode())
                        strategicB = true;

                    return AIState.GetFlag;
                }
                else
                {
                    // Any later pass goes straight to the flag, even if the detour never
                    // succeeded.
                    strategicB = true;
                    float dist = Vector2.Distance(LastPosition, AiUnit.EnemyFlag.Position);
                    if (AiUnit.Path.Count == 0 || dist > 400f)
                    {
                        LastPosition = AiUnit.EnemyFlag.Position;
                        //Only update target to flag when the path is empty or if we thought the flag moved.
                        AiUnit.FindTarget(AiUnit.EnemyFlag.Position);
                      

                        return AIState.GetFlag;
                    }
                    else{

                        return AIState.GetFlag;
                    }
                }
            }
        }
    }
}
