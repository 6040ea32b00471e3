/*
 * Movement state for an AI unit crouched at a cover waypoint. Each Update checks that the current
 * edge, or a neighbouring edge on the target's side, carries the Cover flag, and returns to the
 * previous state if not. While in cover the unit aims at the enemy and stands up now and then for
 * a random time to look. It reacts to damage by retargeting or leaving, switches to Combat on
 * seeing an enemy within 400 units, and gives up after a random maximum time. InCover() runs the
 * same cover test without changing any state.
 */
using Discord;
using Discord.Pathfinding;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;
using System;
using System.Linq;

namespace ProjectX.Entity.AI
{
    public class AI_Movement_InCover : AIStateMethod
    {
        private readonly AIManager _AImanger;
        /// <summary>
        /// Cover duration drawn on Enter; elaspedCoverTime counts up toward it.
        /// </summary>
        private float MaxTimeinCover;
        private float elaspedCoverTime;
        /// <summary>
        /// Peek cycle state: LastVisCheck counts time since the last peek began, StandTime how long
        /// the current peek has lasted, and CheckingVis is true while standing to look.
        /// </summary>
        private float LastVisCheck = 0f;
        private float StandTime = 0f;
        private bool CheckingVis = false;
        private float LastHealth = 100f;

        /// <summary>
        /// Thresholds for the peek cycle; both start at 3 seconds and are redrawn with
        /// Utility.RandomBetween after each use.
        /// </summary>
        private float TimeToWaitforVisCheck = 3f;
        private float TimeToStand = 3f;
        public AI_Movement_InCover(AIUnit ai, AIUnitMovementStateMachine stateMachine)
            : base(ai, stateMachine)
        {
            State = AIState.InCover;
            this._AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            // Health snapshot for spotting damage taken while in cover.
            LastHealth = AiUnit.Life;
            if (AiUnit.CurrentEdge == null)
            {
                // Without an edge the timer starts past the limit; Update also leaves at once in
                // that case.
                elaspedCoverTime = MaxTimeinCover + 1;
            }
            else
            {
                MaxTimeinCover = Utility.RandomBetween(15, 160);
                elaspedCoverTime = 0;
            }
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public bool InCover()
        {
            // Starts from the current edge's type, taking TypeA when it is set and TypeB
            // otherwise.
            WayEdgeType Typ = 0;
            if (AiUnit.CurrentEdge.TypeA != 0)
                Typ = AiUnit.CurrentEdge.TypeA;
           else
                Typ = AiUnit.CurrentEdge.TypeB;
                    
            if (AiUnit.TargetIsWithinRange)
            {
                // With the target on the left, only edges whose right end is the current waypoint
                // are checked, that is, edges reaching toward the target; the other branch mirrors
                // this.
                if (AiUnit.WhatSideIsTarget == Facing.Left)
                {
                    for (int i = 0; i < AiUnit.Current.Neighbors.Count; i++)
                    {
                        WayPoint neighbor = AiUnit.Current.Neighbors[i];
                        // Edges are looked up by the hash of both waypoint IDs. The loop stops at
                        // the first edge with the Cover flag; otherwise Typ ends as the last
                        // matching edge's type, or the starting type if none matched.
                        UInt32 hash = WayEdge.Hash(neighbor.ID, AiUnit.Current.ID);
                        WayEdge edge = _AImanger.Edges[hash];

                        if (AiUnit.Current == edge.GetRightWayPoint())
                        {
                            Typ = edge.GetType(AiUnit.Current);
                            if ((Typ & WayEdgeType.Cover) == WayEdgeType.Cover)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < AiUnit.Current.Neighbors.Count; i++)
                    {
                        WayPoint neighbor = AiUnit.Current.Neighbors[i];
                        UInt32 hash = WayEdge.Hash(neighbor.ID, AiUnit.Current.ID);
                        WayEdge edge = _AImanger.Edges[hash];

                        if (AiUnit.Current == edge.GetLeftWayPoint())
                        {
                            Typ = edge.GetType(AiUnit.Current);
                            if ((Typ & WayEdgeType.Cover) == WayEdgeType.Cover)
                            {
                                break;
                            }
                        }
                    }
                }
            }


            // Cover is a flag bit, so a type that combines Cover with other bits still passes.
            if ((Typ & WayEdgeType.Cover) == WayEdgeType.Cover)
            {
                return true;
            }
            return false;
        }

        public override AIState Update(float Elapsed)
        {
            // Crouch is requested every update; the peek branch below clears it while the unit
            // stands.
            AiUnit.IsTryingToCrouch = true;
            elaspedCoverTime += Elapsed;

            // The default is to return to the previous state, unless the unit is on an edge at a
            // waypoint whose type includes Cover.
            if (AiUnit.CurrentEdge != null && AiUnit.Current != null)
            {
                WayEdgeType Typ = 0;
                if (AiUnit.CurrentEdge.TypeA != 0)
                    Typ = AiUnit.CurrentEdge.TypeA;
                else
                    Typ = AiUnit.CurrentEdge.TypeB;

                if (AiUnit.TargetIsWithinRange)
                {
                    if (AiUnit.WhatSideIsTarget == Facing.Left)
                    {
                        for (int i = 0; i < AiUnit.Current.Neighbors.Count; i++)
                        {
                            WayPoint neighbor = AiUnit.Current.Neighbors[i];
                            UInt32 hash = WayEdge.Hash(neighbor.ID, AiUnit.Current.ID);
                            WayEdge edge = _AImanger.Edges[hash];
                            if (AiUnit.Current == edge.GetRightWayPoint())
                            {
                                Typ = edge.GetType(AiUnit.Current);
                                if ((Typ & WayEdgeType.Cover) == WayEdgeType.Cover)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < AiUnit.Current.Neighbors.Count; i++)
                        {
                            WayPoint neighbor = AiUnit.Current.Neighbors[i];
                            UInt32 hash = WayEdge.Hash(neighbor.ID, AiUnit.Current.ID);
                            WayEdge edge = _AImanger.Edges[hash];
                            if (AiUnit.Current == edge.GetLeftWayPoint())
                            {
                                Typ = edge.GetType(AiUnit.Current);
                                if ((Typ & WayEdgeType.Cover) == WayEdgeType.Cover)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }


                if ((Typ & WayEdgeType.Cover) == WayEdgeType.Cover)
                {
                    AiUnit.Aim = AiUnit.EnemyAngle.RadiansToVector2();
                    AiUnit.IsTryingToMove = false;
                    AiUnit.IsTryingToCrouch = true;

                    //Check for damage tolerance before getting up
                    if(AiUnit.Life < LastHealth)
                    { //We've been damaged from last cover update so check to see if we should be getting up
                        if(AiUnit.LastDamagedBy != null && AiUnit.LastDamagedBy != AiUnit)
                        {//Something hit us
                            // Damage from someone other than the current target switches the
                            // target to that attacker, and the unit stays in cover.
                            if(AiUnit.LastDamagedBy != AiUnit.EnemyTarget)
                            {
                                AiUnit.EnemyTarget = AiUnit.LastDamagedBy;
                            }
                            else
                            {//Same perp who hit us
                                // Hit again by the current target while crouched, the unit leaves
                                // cover for the previous state; while peeking, the peek is cut
                                // short instead and the unit crouches again.
                                if (!CheckingVis)
                                {
                                    LastHealth = AiUnit.Life;
                                    return stateMachine.LastState.State;
                                }
                                else
                                {
                                    CheckingVis = false;
                                    StandTime = 0;
                                }
                            }
                        }
                    }

                    // Snapshot taken on every update so only new damage counts next time.
                    LastHealth = AiUnit.Life;
                    if (AiUnit.EnemyTarget != null)
                    {
                        // A peek starts only while the target is seen and in range, but once
                        // started it runs to its end even if sight is lost.
                        if ((AiUnit.IseeTarget && AiUnit.TargetIsWithinRange) || CheckingVis)
                        {
                            if (CheckingVis == true)
                            {
                                AiUnit.IsTryingToCrouch = false;
                                // Example with the starting values: once LastVisCheck passes 3
                                // seconds the unit stands, stays up until StandTime exceeds 3
                                // seconds, then crouches with a new stand time from
                                // RandomBetween(2, 8).
                                if (StandTime > TimeToStand)
                                {
                                    TimeToStand = Utility.RandomBetween(2, 8);
                                    CheckingVis = false;
                                    StandTime = 0;
                                }
                                StandTime += Elapsed;
                            }
                            else
                            {
                                if (LastVisCheck > TimeToWaitforVisCheck)
                                {
                                    TimeToWaitforVisCheck = Utility.RandomBetween(2, 15);
                                    CheckingVis = true;
                                    LastVisCheck = 0;
                                }
                            }
                        }
                        // LastVisCheck also grows during a peek, so the wait for the next peek
                        // counts from when the previous one began.
                        LastVisCheck += Elapsed;
                    }
                    else
                    {
                        CheckingVis = false;
                    }

                    // Seeing an enemy within 400 units takes priority over the cover timer.
                    if (AiUnit.IseeTarget && AiUnit.DistanceToEnemy < 400)
                    {
                        return AIState.Combat;
                    }
                    else if (elaspedCoverTime > MaxTimeinCover) 
                    {
                        return stateMachine.LastState.State;              
                    }
                    else
                    {
                        // Target is pinned to the current waypoint on each update the unit stays
                        // in cover.
                        AiUnit.Target = AiUnit.Current; return AIState.InCover;
                    }
                }
            }
            return stateMachine.LastState.State;
        }
    }
}
