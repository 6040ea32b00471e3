/*
 * Movement state that sends an AI unit to a cover spot and decides when it has settled there. On
 * entering it asks the unit for a cover spot, using Capture the Flag defensive edges when the
 * unit's behaviour state is Defensive. Each Update switches to Combat when an enemy is within 400
 * units. Once the path is used up, it moves to InCover after more than a second in this state or
 * on touching something while on an edge, and otherwise keeps searching.
 */
using Discord;
using ProjectX.Gameplay.Soldier;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Discord.Pathfinding;

namespace ProjectX.Entity.AI
{
    public class AI_Movement_FindCover : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private Vector2 LastPosition = Vector2.Zero;
        private float elapsedTime=0f;
        public AI_Movement_FindCover(AIUnit ai, AIUnitMovementStateMachine stateMachine)
            : base(ai, stateMachine)
        {
            State = AIState.FindCover;
            this._AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            elapsedTime = 0f;

            // In Capture the Flag, Enter uses the random search; the retry in Update uses the
            // non-random one.
            if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                CheckType(true);
            }
            else
            {
                AiUnit.FindCoverSpot();
            }
        }

        private void CheckType(bool random)
        {
            if(AiUnit.StateMachineBehavior.CurrentState.State == AIState.Defensive)
            {
                // Defensive units look for DefensiveLeft edges, or DefensiveRight when their own
                // base belongs to the green team.
                var type = WayEdgeType.DefensiveLeft;
                if (AiUnit.MyFlagBase.Team == Team.Green)
                    type = WayEdgeType.DefensiveRight;

                // Facing points from the own base toward the enemy base: Left when the own base
                // lies further right on X. The non-random search takes only the edge type.
                if(AiUnit.MyFlagBase.Position.X > AiUnit.EnemyFlagBase.Position.X)
                {
                    if (random)
                        AiUnit.FindCoverSpotRandom(type, Facing.Left);
                    else
                        AiUnit.FindCoverSpot(type);
                }
                else
                {
                    if (random)
                        AiUnit.FindCoverSpotRandom(type, Facing.Right);
                    else
                        AiUnit.FindCoverSpot(type);
                }
            }
            else
            {
                AiUnit.FindCoverSpot();
            }
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public override AIState Update(float Elapsed)
        {
            elapsedTime += Elapsed;

            // Set on every update so the unit keeps walking its path unless the arrival branch
            // below clears it.
            AiUnit.IsTryingToMove = true;
            if (AiUnit.DistanceToEnemy < 400)
            {
                return AIState.Combat;
            }
            else
            {
                // A path of zero or one nodes counts as arrived.
                if (AiUnit.Path.Count == 1 || AiUnit.Path.Count == 0)
                {
                    AiUnit.IsTryingToMove = false;
                    AiUnit.IsTryingToCrouch = true;
                    
                    // elapsedTime counts from Enter, so this fires only after more than one second
                    // in FindCover overall.
                    if (elapsedTime > 1f)                    
                        return AIState.InCover;

                    if (AiUnit.CurrentEdge != null)
                    {
                        // On an edge with no physics contacts, the heading is pushed toward the
                        // last facing to keep the unit moving; any contact counts as being in
                        // cover.
                        if (AiUnit.Body.GetContactList().Count == 0)
                        {
                            if(AiUnit.LastFacing == Facing.Left)
                                AiUnit.Heading.X = -1f;
                            else
                            {
                                AiUnit.Heading.X = 1f;
                            }
                        }
                        else{
                            return AIState.InCover;
                        }
                    }            
                    else 
                    {
                        // With no edge the spot search runs again and the state is kept.
                        if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
                        {
                            CheckType(false);
                        }
                        else
                        {
                            AiUnit.FindCoverSpot();
                        }
                        return AIState.FindCover;
                    }
                    
                }
                return AIState.FindCover;
            }
        }
    }
}
