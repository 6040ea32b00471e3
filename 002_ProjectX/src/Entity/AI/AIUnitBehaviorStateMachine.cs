/*
 * Picks a high-level stance for one AI soldier each frame (none, aggressive, reloading or
 * defensive) and drives the movement state machine it owns. Update first advances movement, then
 * asks the current behavior for the state it wants; a different answer goes through ChangeState,
 * which exits the old behavior, stores it as LastState, resets the state timer and enters the new
 * one. In capture the flag a timed team census can also force aggressive or defensive, while in
 * other game types the unit's AIType adds its own switching rules. Behaviors act mostly by setting
 * flags on the shared AIUnit and by calling ChangeState on the movement machine.
 */
using Discord;
using Microsoft.Xna.Framework;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;

namespace ProjectX.Entity.AI
{
    /// <summary>
    /// Main state manager for how AI unit will react, and rapidly change when needed to. This should be raining data of visuals and events, and leaving the
    /// AiUnit to direct the behavior of what to do. This is the source of AI's brain so to speak.
    /// </summary>
    public class AIUnitBehaviorStateMachine : IAIStatemachine
    {
        /// <summary>
        /// Seconds-style limit compared with ElapsedStateTime, which sums the Elapsed values passed
        /// to Update; an Aggressive-type bot that is still in Defensive after this long while in
        /// cover is switched to Agressive.
        /// </summary>
        private static float MaxAggressiveDefence = 15;
        /// <summary>
        /// Same kind of limit for Defensive-type bots, but their timer is reset whenever they are
        /// not in cover with the target in sight, so it needs five uninterrupted units of that
        /// situation.
        /// </summary>
        private static float MaxDefensiveDefence = 5;
        /// <summary>
        /// Mirrors CurrentState.State; set in the constructor and in ChangeState, and read by the
        /// AIType switches in Update.
        /// </summary>
        private AIState State;
        internal AI_Behavior_Agressive Aggressive;
        internal AI_Behavior_None None;
        internal AI_Behavior_Reloading Reloading;
        internal AI_Behavior_Defensive Defensive;
        /// <summary>
        /// Supplies the list of all soldiers that the capture-the-flag census walks through to
        /// count teammates.
        /// </summary>
        internal AIManager _AIManger;
        internal AIUnit AIUnit;
        /// <summary>
        /// Owned by this machine and updated from its Update; behaviors reach it through the
        /// constructor argument to steer movement.
        /// </summary>
        public AIUnitMovementStateMachine AIUnitMovement;

        public AIUnitBehaviorStateMachine(AIUnit ai, AIManager AImanager)
        {
            _AIManger = AImanager;
            AIUnit = ai;
            AIUnitMovement = new AIUnitMovementStateMachine(ai, AImanager);
            // Behaviors are built after AIUnitMovement because their constructors read it from
            // this machine.
            Aggressive = new AI_Behavior_Agressive(ai, this);
            Reloading = new AI_Behavior_Reloading(ai, this);
            Defensive = new AI_Behavior_Defensive(ai, this);
            None = new AI_Behavior_None(ai, this);
            // Starting the check timer above MaxFlagCheck makes the first capture-the-flag Update
            // run the team census at once instead of waiting a full interval.
            ElapsedCheckFlagTime = MaxFlagCheck + 1;
            // LastState starts as None, so a Reloading entered straight after construction would
            // hand control back to None.
            LastState = None;
            CurrentState = Defensive;
            State = CurrentState.State;
            CurrentState.Enter();
        }

        public AIStateMethod CurrentState { get; set; }

        public AIStateMethod LastState { get; set; }

        private float ElapsedStateTime;

        private float ElapsedCheckFlagTime;

        /// <summary>
        /// Static, so one random interval between 3 and 10 is shared by every bot rather than drawn
        /// per bot.
        /// </summary>
        private static float MaxFlagCheck = Utility.RandomBetween(3, 10);

        /// <summary>
        /// Filled only by the capture-the-flag census, counting every soldier on this unit's team
        /// whether AI or not; outside that mode it stays 0. AI_Behavior_Agressive reads it to
        /// decide whether teammates can cover for it.
        /// </summary>
        internal int TeamMemberCount;

        public void Update(float Elapsed)
        {
            // Movement runs before the behavior so the behavior sees this frame's movement state
            // when it decides.
            AIUnitMovement.Update(Elapsed);
            var state = CurrentState.Update(Elapsed);
            ElapsedStateTime += Elapsed;

            // Behaviors return their own State to stay put; any other value is mapped through
            // GetState, and values with no behavior become null and are ignored by ChangeState.
            if (state != CurrentState.State)
            {
                ChangeState(GetState(state));
            }

            if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                // The census runs once per MaxFlagCheck; in the frames between, only the timer at
                // the bottom advances.
                if (ElapsedCheckFlagTime > MaxFlagCheck)
                {
                    ElapsedCheckFlagTime = 0;

                    // Counts AI teammates currently in Agressive; this unit can count itself, but
                    // the aggressive branch below only reads the count while this unit is not
                    // aggressive.
                    int chasing = 0;
                    TeamMemberCount = 0;
                    for (int i = 0; i < _AIManger.Soldiers.Count; i++)
                    {
                        if (_AIManger.Soldiers[i].PlayerData.Team == AIUnit.PlayerData.Team)
                        {
                            TeamMemberCount++;

                            if (_AIManger.Soldiers[i] is AIUnit)
                            {
                                var unit = _AIManger.Soldiers[i] as AIUnit;
                                if (unit.StateMachineBehavior.CurrentState.State == AIState.Agressive)
                                {
                                    chasing++;
                                }
                            }
                        }
                    }

                    // Green goes defensive only while Green leads and its life is under 40; on a
                    // tie or when behind it leans to attack.
                    if (AIUnit.PlayerData.Team == Team.Green)
                    {
                        if (RulesEngine.RedScore < RulesEngine.GreenScore && AIUnit.Life < 40)
                        {
                            if (CurrentState.State != AIState.Defensive) ChangeState(AIState.Defensive);
                        }
                        else
                        {
                            if (CurrentState.State != AIState.Agressive)
                            {
                                // Green joins the attack while fewer than two thirds of its team
                                // are chasing: with 4 members the limit is 2.67, so up to 2
                                // chasers still let it join. A lone member always attacks.
                                if (TeamMemberCount <= 1 || chasing < (TeamMemberCount / 1.5f)) ChangeState(AIState.Agressive);
                            }
                        }
                    }
                    else
                    {
                        // Mirror of the Green rule: Red turns defensive only while Red leads and
                        // its life is under 40.
                        if (RulesEngine.RedScore > RulesEngine.GreenScore && AIUnit.Life < 40)
                        {
                            if (CurrentState.State != AIState.Defensive) ChangeState(AIState.Defensive);
                        }
                        else
                        {
                            if (CurrentState.State != AIState.Agressive)
                            {
                                // Red uses TeamMemberCount / 2 as an integer division: with 4
                                // members it joins only if at most 1 is chasing, and with 3
                                // members only if nobody is.
                                if (TeamMemberCount <= 1 || chasing < TeamMemberCount / 2) // if nobody is attacking, go attack
                                {
                                    ChangeState(AIState.Agressive);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The timer grows only between checks and is zeroed when a census runs.
                    ElapsedCheckFlagTime += Elapsed;
                }
            }
            else
            {
                if (AIUnit.AIType == AIType.Aggressive)
                {
                    // State is set in the constructor and in ChangeState, so it holds the state
                    // the bot started in or last switched to.
                    switch (State)
                    {
                        // ElapsedStateTime counts from the last ChangeState, not from arriving in
                        // cover, so a bot that reached cover late can switch to attack soon after.
                        case AIState.Defensive:
                            {
                                if (AIUnitMovement.State == AIState.InCover)
                                {
                                    if (ElapsedStateTime > MaxAggressiveDefence)
                                    {
                                        ChangeState(AIState.Agressive);
                                    }
                                }
                                break;
                            }
                        default:
                            break;
                    }
                }
                else if (AIUnit.AIType == AIType.Hunter)
                {
                    // Hunters only stop trying to move once in firing range; they never change
                    // behavior state here.
                    if (AIUnit.IsRangeForFireWeapon)
                    {
                        AIUnit.IsTryingToMove = false;
                    }
                }
                else if (AIUnit.AIType == AIType.Defensive)
                {
                    switch (State)
                    {
                        // The timer is cleared whenever the bot is out of cover or loses sight, so
                        // it switches only after more than MaxDefensiveDefence of staying in cover
                        // with the target visible and then being in firing range.
                        case AIState.Defensive:
                            {
                                if (AIUnitMovement.State == AIState.InCover && AIUnit.IseeTarget)
                                {
                                    if (AIUnit.IsRangeForFireWeapon)
                                    {
                                        if (ElapsedStateTime > MaxDefensiveDefence) ChangeState(AIState.Agressive);
                                    }
                                }
                                else
                                {
                                    ElapsedStateTime = 0;
                                }

                                break;
                            }
                        case AIState.Agressive:
                            break;
                    }
                }
            }
        }

        public void ChangeState(AIState state)
        {
            // Resolves the enum through GetState; values without a behavior here give null and are
            // dropped by the overload below.
            ChangeState(GetState(state));
        }

        public void ChangeState(AIStateMethod newState)
        {
            // Null comes from GetState for values such as movement-only states, and leaves the
            // current behavior running.
            if (newState == null) return;
            State = newState.State;
            ElapsedStateTime = 0;
            // Exit runs before CurrentState is replaced so the old behavior can see which behavior
            // follows it.
            CurrentState.Exit(newState);
            // Recording the outgoing behavior lets AI_Behavior_Reloading return to whatever was
            // active before reloading began.
            LastState = CurrentState;
            CurrentState = newState;
            CurrentState.Enter();
        }

        public AIStateMethod GetState(AIState state)
        {
            // Maps the four behavior values to the instances built in the constructor; every other
            // value falls through to null.
            switch (state)
            {
                case AIState.None:
                    return None;

                case AIState.Agressive:
                    return Aggressive;

                case AIState.Reloading:
                    return Reloading;

                case AIState.Defensive:
                    return Defensive;
            }
            return null;
        }
    }

    public class AI_Behavior_None : AIStateMethod
    {
        public AI_Behavior_None(AIUnit ai, AIUnitBehaviorStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.None;
        }

        public override void Enter()
        {
        }

        public override AIState Update(float Elapsed)
        {
            // Wondering has no behavior in GetState, so ChangeState ignores it and the machine
            // stays in None until something calls ChangeState directly.
            return AIState.Wondering;
        }

        public override void Exit(AIStateMethod newState)
        {
        }
    }

    public class AI_Behavior_Agressive : AIStateMethod
    {
        /// <summary>
        /// Starts at 0, so the first Update detects no damage; after that it holds last frame's
        /// life so a drop means a hit since then.
        /// </summary>
        private float LastHealth;
        private AIUnitMovementStateMachine MovmentState;
        private AIUnitBehaviorStateMachine BehavoirstateMachine;
        private float elapsedtoswitch;

        public AI_Behavior_Agressive(AIUnit ai, AIUnitBehaviorStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Agressive;
            MovmentState = stateMachine.AIUnitMovement;
            BehavoirstateMachine = stateMachine;
        }

        public override void Enter()
        {
        }

        public override AIState Update(float Elapsed)
        {
            if (AiUnit.Life < LastHealth)
            {
                // A hit while on a ladder sends movement to look for cover.
                if (AiUnit.IsOnLadder) // reacting if on a ladder
                {
                    MovmentState.ChangeState(AIState.FindCover);
                }

                // Self-inflicted damage is skipped; the attacker becomes the target when there is
                // none or when it has less life, e.g. attacker at 50 versus current target at 80
                // switches to the attacker.
                if (AiUnit.LastDamagedBy != null && AiUnit.LastDamagedBy != AiUnit)
                {
                    if (AiUnit.LastDamagedBy != AiUnit.EnemyTarget)
                    {
                        if (AiUnit.EnemyTarget == null || AiUnit.LastDamagedBy.Life < AiUnit.EnemyTarget.Life)
                        {
                            AiUnit.EnemyTarget = AiUnit.LastDamagedBy; //it is my target, and is more low on life, is to hunt
                        }
                    }
                }
            }
            // Updated after the damage comparison so the next frame compares against this frame's
            // life.
            LastHealth = AiUnit.Life;

            if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                // This unit carries the enemy flag; movement is pointed home unless it is already
                // taking the flag home or walking somewhere.
                if (AiUnit.EnemyFlag.Carrier == AiUnit)
                {

                    // With teammates (count above 1) the carrier heads straight home and leaves
                    // its own flag to others.
                    if (BehavoirstateMachine.TeamMemberCount > 1)
                    {
                        float home = Vector2.Distance(AiUnit.MyFlagBase.Position, AiUnit.MyFlag.Position);

                        if (MovmentState.CurrentState.State != AIState.TakeFlagHome && MovmentState.CurrentState.State != AIState.WalkTo)
                            MovmentState.ChangeState(AIState.TakeFlagHome);
                    }
                    else
                        {
                        float ghome = Vector2.Distance(AiUnit.MyFlagBase.Position, AiUnit.MyFlag.Position);

                        // A lone carrier whose own flag is more than 54 from its base and held by
                        // someone goes to get it back first, otherwise it heads home.
                        if (ghome > 54 && AiUnit.MyFlag.Carrier != null)
                        {
                            if (MovmentState.CurrentState.State != AIState.TakeFlagHome && MovmentState.CurrentState.State != AIState.WalkTo)
                            MovmentState.ChangeState(AIState.GetFlagBack);
                        }
                        else
                        if (MovmentState.CurrentState.State != AIState.TakeFlagHome && MovmentState.CurrentState.State != AIState.WalkTo)
                            MovmentState.ChangeState(AIState.TakeFlagHome);
                    }
                }
                else
                {
                    // Its own flag being carried hands control to Defensive, which sends movement
                    // to get it back.
                    if (AiUnit.MyFlag.Carrier != null)
                    {
                        return AIState.Defensive;
                    }

                    {
                        // Under 10 life the bot turns defensive when the census saw any team
                        // member, otherwise it keeps attacking.
                        if (AiUnit.Life < 10) // not much life? say defend base
                        {
                            if (BehavoirstateMachine.TeamMemberCount > 0)
                            {
                                return AIState.Defensive;
                            }
                            return AIState.Agressive;
                        }

                        // Movement is sent to fetch the enemy flag when idle, when looking for
                        // cover with over 90 life, or when chasing an enemy farther than 2000
                        // away.
                        var movement = MovmentState.CurrentState.State;
                        if (movement == AIState.None
                            || (movement == AIState.FindCover && AiUnit.Life > 90)
                            || (movement == AIState.Chase && AiUnit.DistanceToEnemy > 2000))
                        {
                            MovmentState.ChangeState(AIState.GetFlag);
                        }
                    }
                }
            }
            else
            {
                // Outside capture the flag, falling under 20 life hands control to Defensive.
                if (AiUnit.Life < 20) // not much life? say defend base
                {
                    return AIState.Defensive;
                }

                // Chase, Combat and Follower are left alone; otherwise an idle bot starts
                // wandering and one that sees its target starts chasing.
                if (MovmentState.CurrentState.State != AIState.Chase && MovmentState.CurrentState.State != AIState.Combat && MovmentState.CurrentState.State != AIState.Follower)
                {
                    if (MovmentState.CurrentState.State == AIState.None)
                    {
                        MovmentState.ChangeState(AIState.Wondering);
                    }
                    else if (AiUnit.IseeTarget)
                    {
                        MovmentState.ChangeState(AIState.Chase);
                    }
                }
            }

            // Reloads in place when the clip is empty, or when it is not full and no target is in
            // range; a Destroyer also needs less than half a clip, e.g. with a 10-round clip it
            // reloads at 4 but not at 6. Unlike Defensive, this never switches to the Reloading
            // behavior.
            if (AiUnit.WeaponManager.SelectedWeapon.Ammo == 0 || (AiUnit.WeaponManager.SelectedWeapon.Ammo != AiUnit.WeaponManager.SelectedWeapon.AmmoMaxClip && !AiUnit.TargetIsWithinRange && (AiUnit.ClassData.SoldierType != SoldierType.Destroyer || AiUnit.WeaponManager.SelectedWeapon.Ammo < AiUnit.WeaponManager.SelectedWeapon.AmmoMaxClip / 2)))
            {
                AiUnit.IsTryingToFire = false;
                AiUnit.IsTryingToReload = true;
            }
            return AIState.Agressive;
        }

        public override void Exit(AIStateMethod newState)
        {
        }
    }

    /// <summary>
    /// Defensive state machine for how the AI should act while being defensive
    /// </summary>
    public class AI_Behavior_Defensive : AIStateMethod
    {
        private AIUnitMovementStateMachine MovmentState;
        /// <summary>
        /// Accumulates time spent below 60 life while not fetching a pack; it is not cleared when
        /// life recovers, so the count carries over to the next low spell.
        /// </summary>
        private float checkforPack = 0;

        public AI_Behavior_Defensive(AIUnit ai, AIUnitBehaviorStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Defensive;
            MovmentState = stateMachine.AIUnitMovement;
        }

        public override void Enter()
        {

        }

        public override AIState Update(float Elapsed)
        {
            if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                // Distance of this team's flag from its base, used to tell whether the flag has
                // been moved.
                float home = Vector2.Distance(AiUnit.MyFlagBase.Position, AiUnit.MyFlag.Position);

                // A flag displaced more than 100 or carried by anyone takes priority: movement
                // goes to get it back and no pack check is made this frame.
                if (home > 100 || AiUnit.MyFlag.Carrier != null)
                {
                    if (MovmentState.CurrentState.State != AIState.GetFlagBack)
                    {
                        MovmentState.ChangeState(AIState.GetFlagBack);
                    }
                }
                else
                {


                    PackCheck(Elapsed);

                    // Any movement other than the cover states or a pack run is replaced by a
                    // cover search, so a running pack fetch is not interrupted.
                    if (MovmentState.CurrentState.State != AIState.InCover && MovmentState.CurrentState.State != AIState.FindCover && MovmentState.CurrentState.State != AIState.GetPack) // isn't moving, take cover and attack
                        MovmentState.ChangeState(AIState.FindCover);
                }


            }
            else
            {

                PackCheck(Elapsed);

                if (MovmentState.CurrentState.State != AIState.InCover && MovmentState.CurrentState.State != AIState.FindCover && MovmentState.CurrentState.State != AIState.GetPack) // isn't moving, take cover and attack
                    MovmentState.ChangeState(AIState.FindCover);
            }
            /// <summary>
            /// Testing to see if i need to load my weapon
            /// </summary>
            if (AiUnit.WeaponManager.SelectedWeapon.Ammo == 0 || ((AiUnit.WeaponManager.SelectedWeapon.Ammo != AiUnit.WeaponManager.SelectedWeapon.AmmoMaxClip)
                && !AiUnit.TargetIsWithinRange))
            {
                // Switching to Reloading stores Defensive as LastState, so Reloading hands control
                // back here once the clip is full. It triggers on an empty clip, or on a partial
                // clip with no target in range.
                return AIState.Reloading;
            }
            else
                return AIState.Defensive;

        }

        /// <summary>
        /// Check to see if i need a health pack. If so, trigger state
        /// </summary>
        private void PackCheck(float Elapsed)
        {
            // Only runs below 60 life and when not already heading to a pack; a search happens
            // once the timer passes 3, and the timer resets whether or not a pack was found, so a
            // failed search is retried about 3 units later.
            if (AiUnit.Life < 60 && MovmentState.CurrentState.State != AIState.GetPack)
            {
                                /// <summary>
                                /// Not chekcing often, but i do need potions if i am in a bad 
                                /// spot and have not moved for some time.
                                /// </summary>
                if (checkforPack > 3)
                {
                    if (AiUnit.FindPack())
                    {
                        MovmentState.ChangeState(AIState.GetPack);
                    }
                    checkforPack = 0;
                }
                else
                {
                    checkforPack += Elapsed;
                }
            }
        }

        public override void Exit(AIStateMethod newState)
        {
        }
    }

    public class AI_Behavior_Reloading : AIStateMethod
    {
        private AIUnitMovementStateMachine MovmentState;

        public AI_Behavior_Reloading(AIUnit ai, AIUnitBehaviorStateMachine stateMachine) : base(ai, stateMachine)
        {
            State = AIState.Reloading;
            MovmentState = stateMachine.AIUnitMovement;
        }

        public override void Enter()
        {
        }

        public override AIState Update(float Elapsed)
        {
            // With no reserve ammo on a finite weapon the bot asks for a weapon change and returns
            // to the behavior it had before reloading.
            if (!AiUnit.WeaponManager.SelectedWeapon.InfiniteAmmo && AiUnit.WeaponManager.SelectedWeapon.AmmoTotal <= 0)
            {
                AiUnit.IsTryingToChangeWeapon = true;
                return stateMachine.LastState.State;
            }
            else
            if (AiUnit.WeaponManager.SelectedWeapon.Ammo == AiUnit.WeaponManager.SelectedWeapon.AmmoMaxClip)
            {
                // A full clip ends the reload and restores the previous behavior.
                return stateMachine.LastState.State;
            }
            else
            {
                // Otherwise the reload request and the hold on firing are reapplied every frame
                // until the clip fills.
                AiUnit.IsTryingToFire = false;
                AiUnit.IsTryingToReload = true;
                return AIState.Reloading;
            }
        }

        public override void Exit(AIStateMethod newState)
        {
        }
    }
}
