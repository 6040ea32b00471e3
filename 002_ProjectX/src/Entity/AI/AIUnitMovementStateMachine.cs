/*
 * Controls where and how one AI soldier moves, holding one instance of each movement behavior and
 * switching between them. Update asks the current movement for the state it wants next and
 * switches through GetState when that differs; the behavior machine and behavior classes also call
 * ChangeState directly. Movements steer by clearing or following the unit's Path, setting
 * IsTryingToMove and choosing targets or waypoints. It starts in None, which stops movement and
 * keeps returning None, so leaving it takes an outside ChangeState.
 */
using Discord;
using Discord.Pathfinding;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Entity.AI
{
    public class AIUnitMovementStateMachine : IAIStatemachine
    {
        internal AIManager _AIManger;

        public AIStateMethod CurrentState { get; set; }

        public AIStateMethod LastState { get; set; }

        /// <summary>
        /// externals
        /// </summary>
        private readonly AI_Movement_Chase Chase;
        /// <summary>
        /// Cover and InCover are public; AI_Movement_Combat holds InCover to test for cover before
        /// switching to it.
        /// </summary>
        public readonly AI_Movement_FindCover Cover;
        private readonly AI_Movment_None None;
        private readonly AI_Movement_WalkToPosition WalkTo;
        private readonly AI_Movement_Wondering Wondering;
        public readonly AI_Movement_InCover InCover;
        private readonly AI_Movement_TakeFlagHome TakeFlagHome;
        private readonly AI_Movement_GetFlag GetFlag;
        private readonly AI_Movement_GetFlagBack GetFlagBack;
        private readonly AI_Movement_GetPack GetPack;
        private readonly AI_Movement_Combat Combat;
        private readonly AI_Movement_Follower Follower;
        /// <summary>
        /// Mirrors CurrentState.State; the behavior machine reads it to check for InCover.
        /// </summary>
        public AIState State;

        public AIUnitMovementStateMachine(AIUnit ai, AIManager AImanager)
        {
            _AIManger = AImanager;
            None = new AI_Movment_None(ai, this);
            Wondering = new AI_Movement_Wondering(ai, this);
            Chase = new AI_Movement_Chase(ai, this);
            WalkTo = new AI_Movement_WalkToPosition(ai, this);
            Cover = new AI_Movement_FindCover(ai, this);
            InCover = new AI_Movement_InCover(ai, this);
            TakeFlagHome = new AI_Movement_TakeFlagHome(ai, this);
            GetFlag = new AI_Movement_GetFlag(ai, this);
            GetFlagBack = new AI_Movement_GetFlagBack(ai, this);
            GetPack = new AI_Movement_GetPack(ai, this);
            Combat = new AI_Movement_Combat(ai, this);
            Follower = new AI_Movement_Follower(ai, this);
            State = AIState.None;
            LastState = None;
            CurrentState = None;
            CurrentState.Enter();
        }

        public void Update(float Elapsed)
        {
            var state = CurrentState.Update(Elapsed);

            // A movement returns its own State to stay; any other value is looked up and entered.
            if (state != CurrentState.State)
            {
                ChangeState(GetState(state));
            }
        }

        public void ChangeState(AIState state)
        {
            ChangeState(GetState(state));
        }

        public void ChangeState(AIStateMethod newState)
        {
            // State is updated first and Exit runs before the swap, so the old movement can see
            // its successor; LastState then lets WalkTo return to the movement it interrupted.
            State = newState.State;
            CurrentState.Exit(newState);
            LastState = CurrentState;
            CurrentState = newState;
            CurrentState.Enter();
        }

        public AIStateMethod GetState(AIState state)
        {
            // Maps twelve movement values to their instances; behavior-only values such as
            // Agressive fall to the default and give null.
            switch (state)
            {
                case AIState.None:
                    return None;

                case AIState.Wondering:
                    return Wondering;

                case AIState.Chase:
                    return Chase;

                case AIState.WalkTo:
                    return WalkTo;

                case AIState.FindCover:
                    return Cover;

                case AIState.InCover:
                    return InCover;

                case AIState.GetFlag:
                    return GetFlag;

                case AIState.TakeFlagHome:
                    return TakeFlagHome;

                case AIState.GetFlagBack:
                    return GetFlagBack;

                case AIState.GetPack:
                    return GetPack;

                case AIState.Combat:
                    return Combat;

                case AIState.Follower:
                    return Follower;

                default:
                    return null;
            }
        }
    }

    public class AI_Movment_None : AIStateMethod
    {
        public AI_Movment_None(AIUnit ai, AIUnitMovementStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.None;
        }

        public override void Enter()
        {
            AiUnit.IsTryingToMove = false;
        }

        public override AIState Update(float Elapsed)
        {
            return AIState.None;
        }

        public override void Exit(AIStateMethod newState)
        {
        }
    }

    public class AI_Movement_Wondering : AIStateMethod
    {
        private readonly AIManager _AImanger;
        /// <summary>
        /// Time spent standing at the end of a path before another destination is chosen.
        /// </summary>
        private float RestTime = 0;
        private Vector2 LastPosition = Vector2.Zero;
        /// <summary>
        /// The first rest lasts 1; each time a new destination is found it is redrawn between 1 and
        /// 2.
        /// </summary>
        private float MaxRestTime = 1.0f;

        public AI_Movement_Wondering(AIUnit ai, AIUnitMovementStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Wondering;
            _AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            // Entering picks a random node straight away, so the bot starts moving without a rest.
            AiUnit.GetRandomNode();
        }

        public override void Exit(AIStateMethod newState)
        {
            // Clearing the rest timer on exit makes a later rest start from zero.
            RestTime = 0;
        }

        public override AIState Update(float Elapsed)
        {
            // An empty path means the bot has arrived or has nowhere to go; it rests, then looks
            // for a new destination.
            if (AiUnit.Path.Count == 0)
            {
                if (RestTime > MaxRestTime)
                {
                    // In team deathmatch the next spot is drawn from the edges of the bot's own
                    // team type, Team1 for Green and Team2 for the rest.
                    if (GlobalShare.world.GameType == GameType.TeamDeathmatch)
                    {
                        if (AiUnit.PlayerData.Team == Team.Green)
                        {
                            if (AiUnit.FindSpotRandom(WayEdgeType.Team1, Facing.Right)) // go to spawn
                            {
                                // The rest timer is only reset when a spot was found; a failed
                                // search is retried on the next frame.
                                RestTime = 0;
                                MaxRestTime = Utility.RandomBetween(1.0f, 2.0f);
                                AiUnit.IsTryingToMove = false;
                            }
                        }
                        else
                        {
                            if (AiUnit.FindSpotRandom(WayEdgeType.Team2, Facing.Right)) // go to spawn
                            {
                                RestTime = 0;
                                MaxRestTime = Utility.RandomBetween(1.0f, 2.0f);
                                AiUnit.IsTryingToMove = false;
                            }
                        }
                    }
                    else
                    {
                        if (AiUnit.GetRandomNode())
                        {
                            RestTime = 0;
                            MaxRestTime = Utility.RandomBetween(1.0f, 2.0f);
                            AiUnit.IsTryingToMove = false;
                        }
                    }
                }
                else
                {
                    RestTime += Elapsed;
                }
            }
            else
            {
                // While a path remains the bot keeps pushing forward along it.
                AiUnit.IsTryingToMove = true;
            }

            return AIState.Wondering;
        }
    }

    public class AI_Movement_WalkToPosition : AIStateMethod
    {
        private float _maxPathTime = 0;
        private float elapsedPathTime = 0;

        public AI_Movement_WalkToPosition(AIUnit ai, AIUnitMovementStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.WalkTo;
        }

        public override void Enter()
        {
            AiUnit.IsTryingToMove = true;
            // The time budget is the straight-line distance divided by 10, e.g. 300 away gives 30
            // before giving up.
            _maxPathTime = Vector2.Distance(AiUnit.Position, AiUnit.Current.Position) / 10;
            AiUnit.Target = AiUnit.Current;
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public override AIState Update(float Elapsed)
        {
            // Being within 15 of TargetPosition counts as arrived and drops to None.
            if (Vector2.Distance(AiUnit.Position, AiUnit.TargetPosition) < 15)
            {
                AiUnit.IsTryingToMove = false;
                elapsedPathTime = 0;
                return AIState.None;
            }
            else
            {
                AiUnit.IsTryingToMove = true;
                elapsedPathTime += Elapsed;

                // Running over budget gives up and returns to the movement that was active before
                // WalkTo; the timer is reset on both exits but not on Enter.
                if (elapsedPathTime > _maxPathTime)
                {
                    AiUnit.IsTryingToMove = false;
                    elapsedPathTime = 0;
                    return stateMachine.LastState.State;
                }
                else
                    return AIState.WalkTo;
            }
        }
    }

    public class AI_Movement_Follower : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private float timeOfSeeing = 0;
        private int Spacing = 0;

        public AI_Movement_Follower(AIUnit ai, AIUnitMovementStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Follower;
            _AImanger = stateMachine._AIManger;
        }

        public override void Enter()
        {
            AiUnit.Path.Clear();
            // Each time following starts, a new gap between 50 and 200 is drawn to keep from the
            // target.
            Spacing = Utility.RandomBetween(50, 200);
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public override AIState Update(float Elapsed)
        {
            if (AiUnit.EnemyTarget == null) return AIState.Wondering;

            // Inside that gap the path is cleared so the bot waits.
            if (AiUnit.DistanceToEnemy < Spacing)
            {
                AiUnit.Path.Clear(); // wait, we are within range
            }
            else
            {
                // When the path runs out the local player's soldier is made the target again
                // before FindEnemyTarget runs.
                if (AiUnit.Path.Count==0)
                {
                    AiUnit.IsTryingToMove = false; // reset
                    AiUnit.EnemyTarget = GlobalShare.LocalPlayer.Soldier; // leader
                    AiUnit.FindEnemyTarget();
                }
            }

            return AIState.Follower;
        }
    }

    public class AI_Movement_Chase : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private float timeOfSeeing = 0;

        public AI_Movement_Chase(AIUnit ai, AIUnitMovementStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Chase;
            _AImanger = stateMachine._AIManger;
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
            if (AiUnit.EnemyTarget == null) return AIState.Wondering;

            // A target on a ladder that is visible and in range makes the bot stand and shoot; if
            // the bot is itself on a ladder it breaks off and wanders instead.
            if (AiUnit.EnemyTarget.IsOnLadder && AiUnit.IseeTarget && AiUnit.IsRangeForFireWeapon)
            {
                if (AiUnit.IsOnLadder)
                {
                    return AIState.Wondering;
                }

                AiUnit.IsTryingToMove = false;
            }
            else
            {
                AiUnit.IsTryingToMove = true;
            }

            // Sight time only grows while the ray hits and the bot is not falling; it moves to
            // Combat after more than 1.5 of it, or at once when in firing range.
            if (AiUnit.RayHit && AiUnit.StateMachine.CurrentState.State != Soldier_State.Falling)
            {
                timeOfSeeing += Elapsed;

                if (timeOfSeeing > 1.5f || AiUnit.IsRangeForFireWeapon)
                {
                    return AIState.Combat;
                }
            }
            else
            {
                // Any frame without a hit resets the sight timer; it is not reset on Enter, so
                // sight gathered in an earlier chase carries over.
                timeOfSeeing = 0;
            }
            // With no path left the bot stops and calls FindEnemyTarget to get a new one.
            if (AiUnit.Path.Count == 0)
            {
                AiUnit.IsTryingToMove = false;
                AiUnit.FindEnemyTarget();
            }

            return AIState.Chase;
        }
    }

    public class AI_Movement_Combat : AIStateMethod
    {
        private readonly AIManager _AImanger;
        private AI_Movement_InCover cover;
        private float elapsedWait;
        private float totalElapsed;
        private int LifeSave;
        private float GrenadeTest;
        private bool ThrowenGrenade = false;
        private WayPoint LastSeen;
        private bool UseLastSeen = false;
        private float distance = 500;

        public AI_Movement_Combat(AIUnit ai, AIUnitMovementStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Combat;
            _AImanger = stateMachine._AIManger;
            cover = stateMachine.InCover;
        }

        public override void Enter()
        {
            AiUnit.Path.Clear();
            elapsedWait = Utility.RandomBetween(1, 5);
            totalElapsed = 0;
            ThrowenGrenade = false;
            GrenadeTest = 0;
            // These values are reset on each entry, so every fight starts with no stored last-seen
            // waypoint.
            LifeSave = AiUnit.Life;
            UseLastSeen = false;
        }

        public override void Exit(AIStateMethod newState)
        {
        }

        public override AIState Update(float Elapsed)
        {
            totalElapsed += Elapsed;

            // A missing, dead or zero-life target ends combat with None; the aggressive behavior
            // then picks Wondering, or GetFlag in capture the flag.
            if (AiUnit.EnemyTarget == null || AiUnit.EnemyTarget.Life <= 0 || AiUnit.EnemyTarget.StateMachine.CurrentState.State == Soldier_State.Dead)
                return AIState.None;

            // must be close to hamper movements
            if (!AiUnit.RayHit && !AiUnit.IsRangeForFireWeapon)
            {
                // Out of sight and out of range, the bot drops its path and, once, walks back to
                // the waypoint where it last saw the target.
                AiUnit.Path.Clear();

                // timed out, retreating to see again
                if (UseLastSeen)
                {
                    AiUnit.GotoWaypoint(LastSeen);
                    UseLastSeen = false;
                    totalElapsed = 0;
                }

                AiUnit.IsTryingToMove = true;

                // If no path resulted, the fight turns back into a chase.
                if (AiUnit.Path.Count == 0)
                {
                    distance = Utility.RandomBetween(100, 600);

                    return AIState.Chase;
                }
            }
            else
            {
                // In sight or in range and standing still: cover is tried first, and InCover needs
                // the unit to be on an edge.
                if (AiUnit.Path.Count == 0)
                {
                    // take cover if we saw the enemy, and found a cover (InCover needs an edge)
                    if (AiUnit.CurrentEdge != null && cover.InCover())
                    {
                        return AIState.InCover;
                    }

                    LifeSave = AiUnit.Life; // mark life, maybe move from fire again

                    // Seeing the target here stores the current waypoint so a later loss of sight
                    // can return to it.
                    if (AiUnit.RayHit)
                    {
                        UseLastSeen = true;
                        LastSeen = AiUnit.Current;
                    }

                    // With no cover found the bot backs off along the graph.
                    AiUnit.MoveBack(WayEdgeType.None);
                }
            }

            // Movement follows the path: stand and watch when there is none, keep moving while one
            // exists.
            if (AiUnit.Path.Count == 0)
                AiUnit.IsTryingToMove = false; // wait and see
            else
                AiUnit.IsTryingToMove = true; // move for positioning

            return AIState.Combat;
        }
    }
}
