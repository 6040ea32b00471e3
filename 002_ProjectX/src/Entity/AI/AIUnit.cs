/*
 * Runs a computer-controlled soldier by producing the same SoldierInput a player would. Each
 * frame, UpdateAI clears the intent flags. While the bot is alive and the game is not won, it then
 * runs the weapon and targeting logic, the behavior state machine (only when UpdateAll is set),
 * waypoint path following, and the control logic that packs Heading, Aim and the flags into Input.
 * While dead, it counts RespawnTimer down and calls Respawn. The routing methods work only while
 * AllowedPathFinds is true, and they clear it. They fill the Path stack through the manager's
 * Dijkstra search and call SetupPathLogic, and UpdatePathLogic then pops waypoints as they are
 * reached.
 */
using Discord;
using Discord.Pathfinding;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Gameplay.Soldier;
using ProjectX.Weapons;
using System;
using System.Collections.Generic;

namespace ProjectX.Entity.AI
{
    /// <summary>
    /// Holds per-bot targeting, aiming and path-following state on top of Soldier. Most fields are
    /// written by the update methods here and read by the behavior state machine, which is built in
    /// the constructor with this unit and the manager.
    /// </summary>
    public class AIUnit : Soldier
    {
        /// <summary>
        /// Direction vector passed to SoldierInput. It comes from the angle toward AimPosition when
        /// an enemy is visible, from Heading while swimming, or from the current waypoint direction
        /// when no enemy is being aimed at.
        /// </summary>
        public Vector2 Aim = Vector2.Zero;

        /// <summary>
        /// World point the bot is aiming at. Each frame it is eased toward the target's shoulder
        /// plus a random offset, or toward the weapon muzzle when there is nothing to shoot, and it
        /// is shifted by the bot's own movement.
        /// </summary>
        private Vector2 AimPosition = Vector2.Zero;
        /// <summary>
        /// Reset every frame. Set when the bot has no aimable target, which lets UpdateControlLogic
        /// point Aim along the path instead of at an enemy.
        /// </summary>
        private bool AimIsHeading = false;
        /// <summary>
        /// Seconds accumulated while the current target is missing or out of sight. When it passes
        /// MaxCheckForEnimes, GetNewTarget runs and this is zeroed.
        /// </summary>
        private float CheckForEnimesUpdate;
        /// <summary>
        /// Edge between Current and the next waypoint, set in SetupPathLogic. Its type flags (Wall,
        /// Jump, Swim) drive jumping, crouching and aiming in UpdateControlLogic.
        /// </summary>
        internal Discord.Pathfinding.WayEdge CurrentEdge;
        public bool DebuggingBot = false;
        public SoldierType DebuggingType;
        public float DistanceToEnemy = 0f;
        private bool DonTAttack = false;
        private bool DrawPath = false;
        /// <summary>
        /// Seconds spent on the current edge. When it exceeds MaxPathTime, UpdatePathLogic abandons
        /// the path.
        /// </summary>
        internal float ElapsedPathTime;
        /// <summary>
        /// Seconds the jump button has been held. HoldJump ends once this passes MaxJumpHold.
        /// </summary>
        internal float ElapsedTimeJumpHold;
        public float EnemyAngle = 0;
        internal Flag EnemyFlag;
        internal FlagBase EnemyFlagBase;
        internal Soldier EnemyTarget;
        /// <summary>
        /// Alternates on each eligible frame for non-automatic weapons, so fire is requested every
        /// other frame and the weapon sees a press followed by a release.
        /// </summary>
        private bool FiredLast = false;
        public Vector2 Heading = Vector2.Zero;
        private bool HoldJump = false;
        public bool IsRangeForFireWeapon = false;
        public bool IsTryingToChangeWeapon = false;
        public bool IsTryingToCrouch = false;
        public bool IsTryingToFire = false;
        public bool IsTryingToJump = false;
        public bool IsTryingToMove = false;
        public bool IsTryingToReload = false;
        public bool IsTryingToRoll = false;
        public bool IsTryingToThrowGrenade = false;
        /// <summary>
        /// Set once the enemy is close (under 700) or in front of the bot. Only after that are
        /// visibility raycasts and aiming done on later frames.
        /// </summary>
        public bool IseeTarget = false;
        public bool IgnoreJump = false;
        /// <summary>
        /// Time budget for the current edge: edge distance / ((Speed_Walk / 2) * 20). For example,
        /// an edge of 400 with Speed_Walk 4 gives 400 / 40 = 10 seconds.
        /// </summary>
        internal float MaxPathTime;
        private float MaxJumpHold = 1f;
        internal Flag MyFlag;
        internal FlagBase MyFlagBase;
        /// <summary>
        /// Waypoint IDs still to visit, with the next one on top. Dijkstra fills it through the ref
        /// parameter; it is consumed by Pop in UpdatePathLogic and cleared on respawn, on timeout
        /// or when an edge is missing.
        /// </summary>
        internal Stack<uint> Path = new Stack<uint>();
        public Facing WhatSideIsTarget = Facing.Left;
        public bool RayHit = false;
        /// <summary>
        /// Seconds until respawn while dead. It is counted down in UpdateAI and respawn fires on
        /// the first frame that sees it at or below zero.
        /// </summary>
        public float RespawnTimer = 2;
        internal AIUnitBehaviorStateMachine StateMachineBehavior;
        internal Pack TargetPack = null;
        public Vector2 TargetPosition;
        /// <summary>
        /// Distance within which an enemy counts as in range. It is recomputed every frame from
        /// screen width, weapon zoom, settings and rangeModifier.
        /// </summary>
        public float VisionModifier = 0f;
        public bool isTryingToMelee = false;

        private readonly AIManager _AIManager;
        /// <summary>
        /// Seconds a missing target is tolerated before retargeting. It is randomized per skill in
        /// UpdateSettings.
        /// </summary>
        private float MaxCheckForEnimes = 3f;
        /// <summary>
        /// Position from the previous frame. The difference to the current Position is added to
        /// AimPosition so the aim point travels with the bot.
        /// </summary>
        private Vector2 _oldPosition = new Vector2();
        private bool _targetWithinRange = false;
        /// <summary>
        /// Seconds since the last arrival check. UpdatePathLogic measures waypoint distance only
        /// after more than 0.1 s, unless a node has already been reached.
        /// </summary>
        private float maxReactionTime = 0f;
        /// <summary>
        /// Per-bot random term added to the fraction of screen width used for vision range. Each
        /// +0.1 adds a tenth of NativeResolution.X to VisionModifier.
        /// </summary>
        private float rangeModifier = 0f;
        /// <summary>
        /// Angle from the right hand to AimPosition. It is converted into Aim.
        /// </summary>
        private float oldrotation = 0;
        public Discord.Pathfinding.WayPoint Current;
        public Discord.Pathfinding.WayPoint Target;
        /// <summary>
        /// Waypoint targeted by the previous jump start. Used with JumpCount to detect repeated
        /// failed jumps toward the same node.
        /// </summary>
        private Discord.Pathfinding.WayPoint LastWayPoint = null;
        private botSkill botSkill = botSkill.easy;

        public AIType AIType;

        public Facing LastFacing;
        /// <summary>
        /// Random vertical offset added to the target's shoulder. It is re-rolled when zero or
        /// every 0.5 s so the aim wanders.
        /// </summary>
        private Vector2 TargetAimVector;
        /// <summary>
        /// When false, CheckVisiblity skips the raycast and returns the last stored result. The
        /// raycast runs only on frames where this flag is set.
        /// </summary>
        public bool AllowVisiblityCheck = false;
        private bool Storedvisiblity = false;
        private bool DontRespawn = false;
        /// <summary>
        /// Seconds since TargetAimVector was last re-rolled.
        /// </summary>
        private float AimUpdate = 0f;
        /// <summary>
        /// Half-range of the random vertical aim offset. Larger values mean wilder aim, and it is
        /// set per skill in UpdateSettings.
        /// </summary>
        private float MaxAimAdjust = 70;
        /// <summary>
        /// SmoothStep fractions applied to AimPosition each frame. Higher values move the aim point
        /// to the target faster on that axis.
        /// </summary>
        private float MaxAngleUpdateX = 0, MaxAngleUpdateY = 0;
        /// <summary>
        /// Gate for every routing method. Each clears it when it runs, and some set it back to true
        /// when no new path is needed.
        /// </summary>
        public bool AllowedPathFinds = false;
        /// <summary>
        /// NodeReached stays true from arrival at a waypoint until SetupPathLogic prepares the next
        /// edge. JumpCount counts repeated jump starts toward the same waypoint.
        /// </summary>
        private bool NodeReached = false;  private int JumpCount = 0;
        /// <summary>
        /// Starts at 5 so the first check in UpdateControlLogic immediately recomputes the
        /// path-facing aim.
        /// </summary>
        private float TimeHeadingInDirection = 5;
        /// <summary>
        /// Aim direction last computed from the Current-to-Target waypoint angle. It is reused
        /// between recomputations.
        /// </summary>
        private Vector2 savedheading = Vector2.Zero;

        /// <summary>
        /// The skill is resolved first because UpdateSettings and the bot name both depend on it.
        /// The soldier is then constructed with a PlayerData that points back at this unit, and the
        /// behavior state machine is created last, once the soldier is set up.
        /// </summary>
        public AIUnit(AIManager AImanager,botSkill skill)
            : base(true)
        {
            _AIManager = AImanager;

            // A random skill is turned into a concrete one. If the drawn value matches no case,
            // the field keeps its easy default.
            if (skill == botSkill.random)
            {
                var r = Utility.RandomBetween(1, 4);

                switch (r)
                {
                    case 1:
                        this.botSkill = botSkill.easy;
                        break;
                    case 2:
                        this.botSkill = botSkill.medium;
                        break;
                    case 3:
                        this.botSkill = botSkill.hard;
                        break;
                }

            }
            else
            {
                this.botSkill = skill;
            }

            // The team stays None until Respawn. Pd.Soldier is set before SoldierConstruct so the
            // player data is linked to this unit during construction.
            var pd = new PlayerData(_AIManager.GetBotName(this.botSkill));
                pd.Team = Team.None;
            pd.Soldier = this;
            SoldierConstruct(pd, false);
            // Must run after botSkill is final, since every tuning value is chosen by skill.
            UpdateSettings();
            StateMachineBehavior = new AIUnitBehaviorStateMachine(this, AImanager);
            // Passes the shared graphics device and debug font to WayPoint's static setup on every
            // bot construction.
            WayPoint.Initilize(GlobalShare.GraphicsDevice, GlobalShare.DebugFont);
        }

        /// <summary>
        /// Sets the aim speed, aim jitter, retarget delay and vision range term for the skill.
        /// Moving from easy to hard raises the SmoothStep fractions, shrinks MaxAimAdjust (from
        /// 200–600 down to 10–20) and shortens MaxCheckForEnimes (from 2–6 s down to 0.5–1 s). A
        /// value of random never reaches this switch because the constructor resolves it.
        /// </summary>
        public void UpdateSettings()
        {
            switch (botSkill)
            {
                case botSkill.easy:
                    MaxAngleUpdateX = 0.07f;
                    MaxAngleUpdateY = 0.06f;
                    MaxAimAdjust = Utility.RandomBetween(200, 600);
                    MaxCheckForEnimes = Utility.RandomBetween(2f, 6f);
                    // The upper bound of the easy range term is the inherited LadderLockOutMax
                    // value.
                    rangeModifier = Utility.RandomBetween(0.1f, LadderLockOutMax);
                    break;
                case botSkill.medium:
                    MaxAngleUpdateX = 0.1f;
                    MaxAngleUpdateY = 0.1f;
                    MaxAimAdjust = Utility.RandomBetween(100, 200);
                    MaxCheckForEnimes = Utility.RandomBetween(1f, 3);
                    rangeModifier = Utility.RandomBetween(0.0f, 0.2f);

                    break;
                case botSkill.hard:
                    MaxAngleUpdateX = 0.2f;
                    MaxAngleUpdateY = 0.15f;
                    MaxAimAdjust = Utility.RandomBetween(10, 20);
                    MaxCheckForEnimes = Utility.RandomBetween(0.5f, 1f);
                    // A hard bot gets a zero or negative range term, so its VisionModifier is at
                    // most the unmodified value.
                    rangeModifier = Utility.RandomBetween(-0.2f, 0f); 
                    break;
            }
        }

        /// <summary>
        /// True only after UpdateWeaponLogic found the live target closer than VisionModifier this
        /// frame. It is cleared when the target is out of range or gone.
        /// </summary>
        public bool TargetIsWithinRange
        {
            get
            {
                return _targetWithinRange;
            }
        }

        /// <summary>
        /// Does not call base.Initialize. The bot starts in the Dead state with a delay of
        /// RespawnTimerOnDeath plus 1–8 random seconds, so its first real spawn goes through
        /// Respawn from UpdateAI.
        /// </summary>
        public override void Initialize(SoldierType type, Vector2 pos)
        {
             
            LoadCollisions();
            RespawnTimer = Soldier.RespawnTimerOnDeath + Utility.RandomBetween(1f, 8f);
            SetClass(type);
            StateMachine.ChangeState(Soldier_State.Dead);
            Initialized = true;
            Position = pos;
        }

        /// <summary>
        /// Brings the bot back to life at pos. In Deathmatch it first picks Green or Red from the
        /// random draw, then reinitializes the soldier, resets behavior to aggressive, clears the
        /// old path and snaps Current to the nearest waypoint.
        /// </summary>
        private void Respawn(SoldierType type, Vector2 pos)
        {
            var t = Utility.RandomBetween(1,3);
            if (GlobalShare.world.GameType == GameType.Deathmatch)
            {
                switch (t)
                {
                    case 1:
                        PlayerData.Team = Team.Green;
                        break;
                    case 2:
                        PlayerData.Team = Team.Red;
                        break;
                }
            }

            // Runs after the Deathmatch team choice so the base initialization sees the new team.
            base.Initialize(type, pos);
            t = Utility.RandomBetween(1, 3);
            AIType = AIType.Aggressive;
            

            StateMachineBehavior.ChangeState(AIState.Agressive);
            Path.Clear();
            Current = _AIManager.FindNearestNode(this);
            // In Deathmatch the new target is the other soldier with the highest score. Only
            // scores above zero qualify, so if nobody has scored, EnemyTarget keeps whatever it
            // held before.
            if (GlobalShare.world.GameType == GameType.Deathmatch)
            {
                int mostscore = 0;
                for (int i = 0; i < _AIManager.Soldiers.Count; i++)
                {
                    Soldier s = _AIManager.Soldiers[i];
                    if (s == this)
                    {
                        continue;
                    }

                    if (mostscore < s.Score)
                    {
                        EnemyTarget = s;
                        mostscore = s.Score;
                    }
                }
            }
            else EnemyTarget = null;
            // The bot stands still until the behavior layer issues a new path.
            TargetPosition = Vector2.Zero;
            IsTryingToMove = false;

            HasSpawnedIntial = true;

            // Capture the flag: a Green bot takes the red flag as its enemy flag. Every other team
            // takes the else branch and is paired the other way round.
            if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
            {
                if (PlayerData.Team == Team.Green)
                {
                    EnemyFlag = GlobalShare.world.FlagRed;
                    MyFlag = GlobalShare.world.FlagGreen;
                    EnemyFlagBase = GlobalShare.world.FlagBaseRed;
                    MyFlagBase = GlobalShare.world.FlagBaseBlue;
                }
                else
                {
                    MyFlag = GlobalShare.world.FlagRed;
                    EnemyFlag = GlobalShare.world.FlagGreen;
                    EnemyFlagBase = GlobalShare.world.FlagBaseBlue;
                    MyFlagBase = GlobalShare.world.FlagBaseRed;
                }
            }
        }

        private void UpdateInputs()
        {
        }

        /// <summary>
        /// UpdateAll gates only the behavior state machine. Weapon, path and control logic run
        /// every frame while the bot is alive and the game is not won.
        /// </summary>
        public void UpdateAI(float Elapsed, bool UpdateAll)
        {
            // Intent flags are cleared every frame because the logic below only ever sets them.
            // Without this reset, a jump or fire request would carry over into later frames.
            IsTryingToJump = false;
            IsTryingToRoll = false;
            IsTryingToChangeWeapon = false;
            IsTryingToFire = false;
            isTryingToMelee = false;
            IsTryingToReload = false;
            IsTryingToThrowGrenade = false;
            IsTryingToCrouch = false;
            RayHit = false;
            AimIsHeading = false;
            IgnoreJump = false;
            Heading = Vector2.Zero;
            
            UpdateInputs();
            
            // The bot is alive only if it has life left and the soldier state machine is not in
            // Dead.
            if (Life > 0 && StateMachine.CurrentState.State != Soldier_State.Dead)
            {
                if (!GlobalShare.world.GameWon)
                {
                    UpdateWeaponLogic(Elapsed);
                    if (UpdateAll)
                    {
                        StateMachineBehavior.Update(Elapsed);
                    }
                    UpdatePathLogic(Elapsed);
                    UpdateControlLogic(Elapsed);
                }
                else
                {
                    // After the game is won the bot sends an empty input, so it stops acting.
                    Input = new SoldierInput();
                }
            }
            else
            {

                // First frame after life reaches zero: the respawn timer is armed, behavior and
                // movement states are reset, and Die is called once. On later frames the state is
                // Dead and the else branch runs instead.
                if (StateMachine.CurrentState.State != Soldier_State.Dead)
                {
                    RespawnTimer = Soldier.RespawnTimerOnDeath;

                    StateMachineBehavior.ChangeState(AIState.Agressive);
                    StateMachineBehavior.AIUnitMovement.ChangeState(AIState.None);
                    Die(LastDamagedBy, false);
                    if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
                    {
                        if (GlobalShare.world.SuddenDeath)
                        {
                            // A sudden-death capture-the-flag death sets DontRespawn, which blocks
                            // respawn; nothing in this class clears it.
                            DontRespawn = true;
                        }

                    }
                }
                else
                {
                    if (!DontRespawn)
                    {
                        // Outside Deathmatch the spawn point is chosen by team, and in Deathmatch
                        // GetSpawn is called without one. A debugging bot always comes back as
                        // DebuggingType.
                        if (RespawnTimer <= 0)
                        {
                            if (GlobalShare.world.GameType != GameType.Deathmatch)
                            {
                                if (!DebuggingBot) Respawn(_AIManager.GetRandomType(PlayerData.Team), _AIManager.GetSpawn(PlayerData.Team));
                                else Respawn(DebuggingType, _AIManager.GetSpawn(PlayerData.Team));
                            }
                            else
                            {
                                if (!DebuggingBot) Respawn(_AIManager.GetRandomType(PlayerData.Team), _AIManager.GetSpawn());
                                else Respawn(DebuggingType, _AIManager.GetSpawn());
                            }
                        }
                        else if (RespawnTimer > 0)
                        {
                            // Clamped at zero, so respawn happens on the next frame. For example,
                            // 0.01 left minus an elapsed 0.016 gives −0.006, which becomes 0, and
                            // the following frame respawns.
                            RespawnTimer -= Elapsed;
                            if (RespawnTimer < 0) RespawnTimer = 0;
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Updates this unit through the inherited remote update only, with no AI logic.
        /// </summary>
        public void UpdateR(float Elapsed)
        {
             
            UpdateRemote(Elapsed);
        }

        /// <summary>
        /// Tracks the current enemy and decides whether to aim and shoot. It computes the distance
        /// and vision range, checks sight with a raycast, eases AimPosition toward the enemy, and
        /// sets fire or melee intent. When the target is dead or missing, it may send the bot for a
        /// health pack, and after a delay it picks a new target.
        /// </summary>
        public void UpdateWeaponLogic(float Elapsed)
        {
            // Set on any frame where the enemy cannot be engaged. This drives the retarget
            // countdown at the end of the method.
            bool missingtarget = false;
            if (EnemyTarget != null && EnemyTarget.Life > 0 && EnemyTarget.StateMachine.CurrentState.State != Soldier_State.Dead)
            {
                DistanceToEnemy = Vector2.Distance(Position, EnemyTarget.Position);

                // Vision range is the screen width plus a fraction of it. For example, a width of
                // 1280, zoom 1, setting 0.5 and rangeModifier 0.1 give 1280 + 1280 × 0.6 = 2048.
                // Crouching uses its own setting term.
                if(StateMachine.CurrentState.State == Soldier_State.Crouching) VisionModifier = GlobalShare.NativeResolution.X + (GlobalShare.NativeResolution.X * (1 - WeaponManager.SelectedWeapon.ZoomValue + Settings.AI_RangeModifier_Crouched + rangeModifier));
                else VisionModifier = GlobalShare.NativeResolution.X + (GlobalShare.NativeResolution.X * (1 - WeaponManager.SelectedWeapon.ZoomValue + Settings.AI_RangeModifier + rangeModifier));

                if (DistanceToEnemy < VisionModifier)
                {
                    _targetWithinRange = true;
                    // Records which side the enemy is on. MoveBack and FindCoverSpot use this to
                    // flee the opposite way.
                    if (Position.X > EnemyTarget.Position.X)
                    {
                        WhatSideIsTarget = Facing.Left;
                    }
                    else
                    {
                        WhatSideIsTarget = Facing.Right;
                    }

                    // The raycast to the enemy head runs only once IseeTarget has been set on an
                    // earlier frame by the distance-or-facing check below.
                    if (IseeTarget)
                    {
                    if(CheckVisiblity(EnemyTarget.Head.WorldPosition))
                    {
                            
                            // Adds the bot's own movement since the last frame to the aim point,
                            // so moving does not drag the aim off target.
                            Vector2 p = Position - _oldPosition;

                            AimPosition.X += p.X;
                            AimPosition.Y += p.Y;

                            Vector2 target = EnemyTarget.RShoulder.WorldPosition;
                            AimUpdate += Elapsed;
                            // Re-rolls the vertical aim offset when it is unset or older than 0.5
                            // s.
                            if (TargetAimVector == Vector2.Zero || AimUpdate > 0.5f)
                            {
                                // A standing bot with a sniper rifle gets extra jitter on top of
                                // the field value: 200–600 for easy, 50–200 for medium, and none
                                // for hard. The local MaxAimAdjust shadows the field, and
                                // this.MaxAimAdjust adds the field back in.
                                if (StateMachine.CurrentState.State != Soldier_State.Crouching && WeaponManager.SelectedWeapon is WeaponSniper)
                                {
                                    var MaxAimAdjust = 0f;
                                    if (botSkill == botSkill.easy) MaxAimAdjust =  Utility.RandomBetween(200,600);
                                    else if (botSkill == botSkill.medium) MaxAimAdjust = Utility.RandomBetween(50, 200);
                                    MaxAimAdjust += this.MaxAimAdjust;
                                    TargetAimVector.Y = Utility.RandomBetween(-MaxAimAdjust, MaxAimAdjust);
                                }
                                else
                                {

                                    TargetAimVector.Y =  Utility.RandomBetween(-MaxAimAdjust, MaxAimAdjust);
                                }
                                AimUpdate = 0;
                            }
                            target += TargetAimVector;
                            // Each axis moves only part of the way per frame, using its skill
                            // fraction, so the aim converges over several frames.
                            AimPosition.X = MathHelper.SmoothStep(AimPosition.X, target.X, MaxAngleUpdateX);
                            AimPosition.Y = MathHelper.SmoothStep(AimPosition.Y, target.Y, MaxAngleUpdateY);
                            RayHit = true;
                            _oldPosition = Position;
                            // EnemyAngle is the exact angle to the enemy shoulder. Aim is built
                            // from the angle to the smoothed, jittered AimPosition instead.
                            EnemyAngle = Utility.AngleBetweenVectors(RightHand.WorldPosition, EnemyTarget.RShoulder.WorldPosition);
                            oldrotation = Utility.AngleBetweenVectors(RightHand.WorldPosition, AimPosition);
                            // Distance between the aim point and the enemy shoulder. Firing
                            // requires it to be under 100, together with being inside both the
                            // vision range and the weapon's range.
                            float ddis = Vector2.Distance(AimPosition, EnemyTarget.RShoulder.WorldPosition);
                            Aim = Utility.RadiansToVector2(oldrotation);

                            Aim.Normalize();
                            if (DistanceToEnemy <= VisionModifier && ddis < 100 && DistanceToEnemy <= WeaponManager.SelectedWeapon.Range)
                            {
                                IsRangeForFireWeapon = true;
                            }
                            else
                            {
                                IsRangeForFireWeapon = false;
                            }
                            // A visible target resets the retarget countdown.
                            CheckForEnimesUpdate = 0;


                            if (WeaponManager.SelectedWeapon is WeaponSniper)
                            {
                                WeaponSniper w = WeaponManager.SelectedWeapon as WeaponSniper;
                                // While the sniper's _recoke flag is set, the aim point is pulled
                                // toward the muzzle.
                                if (w._recoke) AimPosition = Vector2.SmoothStep(AimPosition, WeaponManager.SelectedWeapon.Muzzle.WorldPosition, 0.2f);
                            }

                            // Attacks only when not suppressed, in firing range and with a Ready
                            // weapon. On a ladder, no attack intent is set.
                            if (!DonTAttack && IsRangeForFireWeapon && WeaponManager.SelectedWeapon.State == WeaponState.Ready)
                            {
                                
                                if (!IsOnLadder)
                                {
                                    // Under 100 units the bot requests melee instead of firing.
                                    if(DistanceToEnemy < 100)
                                    {
                                        IsTryingToFire = false;
                                        isTryingToMelee = true;
                                        
                                        
                                    }
                                    else
                                    {
                                        // Semi-automatic weapons need a release between shots, so
                                        // FiredLast makes the fire intent go true on alternate
                                        // eligible frames.
                                        if (!WeaponManager.SelectedWeapon.IsAuto)
                                        {

                                            if (FiredLast)
                                            {
                                                FiredLast = false;
                                            }
                                            else
                                            {
                                                IsTryingToFire = true;
                                                FiredLast = true;
                                            }
                                        }
                                        else
                                        {
                                            IsTryingToFire = true;
                                        }
                                    }
                                }
                            }
                            else if (WeaponManager.SelectedWeapon.State == WeaponState.Reloading)
                            {
                                // While reloading, the aim point drifts toward the muzzle.
                                AimPosition = Vector2.SmoothStep(AimPosition, WeaponManager.SelectedWeapon.Muzzle.WorldPosition, 0.14f);
                            }
                        }
                        else
                        {
                            // The raycast hit a wall. The bot lowers its aim, lets Aim follow the
                            // path and starts the retarget countdown.
                            _oldPosition = Position;

                            AimPosition = Vector2.SmoothStep(AimPosition, WeaponManager.SelectedWeapon.Muzzle.WorldPosition, 0.14f);
                            AimIsHeading = true;
                            RayHit = false;
                            missingtarget = true;
                        }
                    }
                    else
                    {
                        _oldPosition = Position;
                        AimPosition = Vector2.SmoothStep(AimPosition, WeaponManager.SelectedWeapon.Muzzle.WorldPosition, 0.14f);

                        // The enemy becomes noticed if it is within 700 units or on the side the
                        // bot is facing. Otherwise it is treated as missing.
                        if (DistanceToEnemy < 700 || ((FacingDirection == Facing.Right && EnemyTarget.Position.X > Position.X) || (FacingDirection == Facing.Left && EnemyTarget.Position.X < Position.X)))
                        {
                            IseeTarget = true;
                        }
                        else
                        {
                            missingtarget = true;
                            IseeTarget = false;
                        }
                    }
                }
                else
                {
                    // The enemy is out of vision range, so the bot stops aiming at it and counts
                    // toward retargeting.
                    AimPosition = Vector2.SmoothStep(AimPosition, WeaponManager.SelectedWeapon.Muzzle.WorldPosition, 0.14f);
                    AimIsHeading = true;
                    _targetWithinRange = false;
                    missingtarget = true;
                }
                // Retargets only after MaxCheckForEnimes seconds of missing frames. For example, a
                // hard bot tolerates 0.5–1 s before calling GetNewTarget.
                if (missingtarget)
                {
                    IsRangeForFireWeapon = false;
                    if (CheckForEnimesUpdate > MaxCheckForEnimes)
                    {
                        AimIsHeading = true;
                        CheckForEnimesUpdate = 0;
                        GetNewTarget();
                    }
                    else
                    {
                        CheckForEnimesUpdate += Elapsed;
                    }
                }

            }
            else
            {
                // The target is null, dead, or has no life. If the bot's Life is under a threshold
                // and the target's pack is within a radius, the bot switches to fetching that
                // pack. Default is Life 100 within 6000; Defensive is 80 within 6000; TakeFlagHome
                // is 80 within 600; GetFlagBack is 40 within 1000. For example, Life 30 in
                // GetFlagBack with the pack 800 away triggers GetPack.
                _oldPosition = Position;
                AimPosition = Vector2.SmoothStep(AimPosition, WeaponManager.SelectedWeapon.Muzzle.WorldPosition, 0.14f);
                if (EnemyTarget != null)
                {
                    float rmax = 6000;
                    float hp = 100;

                    if (StateMachineBehavior.CurrentState.State == AIState.Defensive)
                    {
                        rmax = 6000;
                        hp = 80;
                    }
                    else
                    {
                        switch (StateMachineBehavior.AIUnitMovement.State)
                        {
                            case AIState.TakeFlagHome:
                                rmax = 600;
                                hp = 80;
                                break;
                            case AIState.GetFlagBack:
                                rmax = 1000;
                                hp = 40;
                                break;
                        }
                    }

                    if (Life < hp)
                    {
                        var dh = Vector2.Distance(Position, EnemyTarget.Pack.Position);
                        if (dh < rmax)
                        {
                            TargetPack = EnemyTarget.Pack;
                            StateMachineBehavior.AIUnitMovement.ChangeState(AIState.GetPack);
                        }
                    }
                }
                // With no live target, a new one is picked immediately rather than after the
                // missing-target delay.
                IseeTarget = false;
                _targetWithinRange = false;
                CheckForEnimesUpdate = 0;
                GetNewTarget();
                AimIsHeading = true;

            }
        }

        /// <summary>
        /// Chooses the nearest live, initialized soldier that is not at the origin. Outside
        /// Deathmatch it must also be on another team. The first soldier in list order within 300
        /// units is taken at once, even if a closer one comes later. Otherwise the closest under
        /// 30000 wins, and if none qualifies, EnemyTarget becomes null.
        /// </summary>
        private void GetNewTarget()
        { 
            float lowDis = 30000;
            int soildier = -1;
            for (int i = 0; i < _AIManager.Soldiers.Count; i++)
            {
                if (_AIManager.Soldiers[i] == this)
                {
                    continue;
                }
                if (_AIManager.Soldiers[i].StateMachine.CurrentState.State == Soldier_State.Dead)
                {
                    continue;
                }

                if (_AIManager.Soldiers[i].Life == 0)
                {
                    continue;
                }
                if (GlobalShare.world.GameType != GameType.Deathmatch)
                {
                    if (_AIManager.Soldiers[i].PlayerData.Team == PlayerData.Team)
                    {
                        continue;
                    }
                }
                if (!_AIManager.Soldiers[i].Initialized)
                {
                    continue;
                }

                if (_AIManager.Soldiers[i].Position == Vector2.Zero)
                {
                    continue;
                }

                float dis = Vector2.Distance(Position, _AIManager.Soldiers[i].Position);

                if (dis < lowDis)
                {
                    if (dis < 300)
                    {
                        DistanceToEnemy = dis;
                        EnemyTarget = _AIManager.Soldiers[i];
                        return;
                    }
                    else
                    {
                        lowDis = dis;
                        soildier = i;
                    }
                }
            }

            // Soldier is −1 when no candidate was closer than 30000.
            if (soildier != -1)
            {
                DistanceToEnemy = lowDis;
                EnemyTarget = _AIManager.Soldiers[soildier];
            }
            else
            {
                EnemyTarget = null;
            }
          
        }

        /// <summary>
        /// Chooses the enabled pack of another soldier. The first one within 300 in list order is
        /// taken at once, otherwise the nearest under 3000. It writes the distance into
        /// DistanceToEnemy, and when it returns false, TargetPack keeps its previous value.
        /// </summary>
        public bool FindPack()
        { 
            float lowDis = 30000;
            int pack = -1;
            for (int i = 0; i < _AIManager.Soldiers.Count; i++)
            {
                if (_AIManager.Soldiers[i] == this)
                {
                    continue;
                }
                if (!_AIManager.Soldiers[i].Pack.Enabled)
                {
                    continue;
                }
                float dis = Vector2.Distance(Position, _AIManager.Soldiers[i].Pack.Position);

                if (dis < lowDis)
                {
                    if (dis < 300)
                    {
                        DistanceToEnemy = dis;
                        TargetPack = _AIManager.Soldiers[i].Pack;
                        return true;
                    }
                    else
                    {
                        lowDis = dis;
                        pack = i;
                    }
                }
            }

            if (pack != -1 && lowDis < 3000)
            {
                DistanceToEnemy = lowDis;
                TargetPack = _AIManager.Soldiers[pack].Pack;
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Prepares the edge from Current to the waypoint on top of Path. It zeroes the edge timer,
        /// sets the time budget and marks the bot as moving. If the manager has no edge under the
        /// hashed pair of IDs, the path is dropped, but Target still points at the peeked waypoint.
        /// </summary>
        public void SetupPathLogic()
        {
            if (Path.Count > 0)
            {
                Target = _AIManager.WayPointsById[Path.Peek()];
                uint ID = WayEdge.Hash(Current.ID, Target.ID);
                ElapsedPathTime = 0;
                if (_AIManager.Edges.ContainsKey(ID))
                {
                    CurrentEdge = _AIManager.Edges[ID];
                    // Budget is distance / ((Speed_Walk / 2) × 20). For example, an edge of 600
                    // with Speed_Walk 6 gives 600 / 60 = 10 s.
                    MaxPathTime = _AIManager.Edges[ID].Distance / ((ClassData.Attributes.Speed_Walk / 2f) * 20f);
                    IsTryingToMove = true;
                }
                else
                {
                    Path.Clear();
                }
                // Cleared so the next arrival check waits for the bot to actually reach the new
                // target.
                NodeReached = false;
            }
        }

        /// <summary>
        /// Follows the path while moving or after a node was reached. Arrival is checked every 0.1
        /// s, or every frame once NodeReached is set, against a radius of 60, or 120 when the next
        /// edge is water. On arrival, the top waypoint is popped and the next edge is prepared. An
        /// edge whose time budget runs out clears the path and re-snaps Current when the bot has
        /// drifted.
        /// </summary>
        public void UpdatePathLogic(float Elapsed)
        {
            if (IsTryingToMove || NodeReached)
            {
                if (Target == null) return;
                if (maxReactionTime > 0.1f ||  NodeReached)
                {
                    float dis = Vector2.Distance(Position, Target.Position);
                    float d = 60;
                    if (Path.Count > 0)
                    {
                        uint point = Path.Peek();
                        uint id = WayEdge.Hash(Current.ID, point);
                        if (Current.ID != point)
                        {
                            // Reading Edges[id] directly assumes an edge exists between Current
                            // and the next ID, which SetupPathLogic checked when the path was set
                            // up.
                            WayEdgeType type = _AIManager.Edges[id].GetType(Current);
                            if ((type & WayEdgeType.Water) == WayEdgeType.Water)
                                d = 120;
                        }
                    }
                    // NodeReached stays true until SetupPathLogic runs, so a bot waiting to jump
                    // keeps coming back here every frame.
                    if (dis < d || NodeReached)
                    {
                        NodeReached = true;
                        if (Path.Count == 0)
                        {
                            // At the end of the path the bot stops, except in the WalkTo movement
                            // state, where IsTryingToMove stays set.
                            if (StateMachineBehavior.AIUnitMovement.State != AIState.WalkTo ) IsTryingToMove = false;
                            return;
                        }
                        else
                        {
                            uint point = Path.Peek();
                            // When the top ID is already Current, it is popped without any edge
                            // checks.
                            if (Current.ID == point)
                            {
                                Current = _AIManager.WayPointsById[Path.Pop()];
                                SetupPathLogic();
                            }
                            else
                            {
                                uint id = WayEdge.Hash(Current.ID, point);
                                WayEdgeType type = _AIManager.Edges[id].GetType(Current);
                                // Ordinary edges and water jump edges advance at once. A dry jump
                                // edge advances only once the bot is on the ground or a ladder and
                                // not mid-jump; until then IgnoreJump stops UpdateControlLogic
                                // from starting another jump.
                                if (!((type & WayEdgeType.Water) != WayEdgeType.Water && (type & WayEdgeType.Jump) == WayEdgeType.Jump)
                                    || ((type & WayEdgeType.Jump) == WayEdgeType.Jump && (IsOnLadder || IsOnGround) && !Input.IsJumping))
                                {
                                    HoldJump = false;
                                    IsTryingToJump = false;
                                    ElapsedTimeJumpHold = 0;
                                    Current = _AIManager.WayPointsById[Path.Pop()];
                                    SetupPathLogic();
                                }
                                else
                                {
                                    IgnoreJump = true;
                                }
                            }
                        }
                    }
                    // Edge timeout, which also fires when UpdateControlLogic forces it after
                    // repeated jumps. Current is re-snapped if the bot is farther than the arrival
                    // radius from it, and the path is dropped so the behavior layer must route
                    // again.
                    if (ElapsedPathTime > MaxPathTime)
                    {
                        if (Current == null) return;
                        ElapsedPathTime = 0;
                        if (Vector2.Distance(Current.Position, Position) > d)
                        {
                            Current = _AIManager.FindNearestNode(this);
                        }
                        Path.Clear();
                    }
                    maxReactionTime = 0;
                }
                // Steering follows the current Target waypoint every frame while moving.
                TargetPosition = Target.Position;
                ElapsedPathTime += Elapsed;
                maxReactionTime += Elapsed;
            }
        }

        /// <summary>
        /// Turns the path state into movement intent. The heading is snapped to discrete up and
        /// down values and to full or half horizontal speed. Jump holds are handled for wall and
        /// jump edges, and aim follows the path when no enemy is being aimed at. Input is rebuilt
        /// every frame, with a zero Heading when not moving.
        /// </summary>
        public void UpdateControlLogic(float Elapsed)
        {
            if (IsTryingToMove && Target != null)
            {
                
                float angle = Utility.AngleBetweenVectors(Position, TargetPosition);
                Heading = Utility.RadiansToVector2(angle);
                Heading.Normalize();
                // The vertical component is snapped to −1, 0 or 1. Toward a target with larger Y
                // it needs more than 0.4, and toward a smaller Y it needs less than −0.2. For
                // example, (0.95, −0.3) toward a higher-up target becomes Y = −1.
                if (TargetPosition.Y > Position.Y)
                {
                    if (Heading.Y > 0.4)
                        Heading.Y = 1;
                    else
                        Heading.Y = 0;
                }
                else if (TargetPosition.Y < Position.Y)
                {
                    if (Heading.Y < -0.2)
                        Heading.Y = -1;
                    else
                        Heading.Y = 0;
                }
                if (CurrentEdge != null)
                {
                    WayEdgeType type = CurrentEdge.GetType(Current);
                    // Wall edges hold jump while crouching. A new hold is limited to 0.5 s.
                    if ((type & WayEdgeType.Wall) == WayEdgeType.Wall)
                    {
                        HoldJump = true;
                        IsTryingToCrouch = true;
                        if (!IsTryingToJump)
                        {
                            IsTryingToJump = true;
                            MaxJumpHold = 0.5f;
                        }
                    }

                    // Keeps jump pressed until the hold time passes MaxJumpHold, then releases it
                    // and resets the timer.
                    if (HoldJump)
                    {
                        ElapsedTimeJumpHold += Elapsed;
                        IsTryingToJump = true;
                        if (ElapsedTimeJumpHold > MaxJumpHold)
                        {
                            HoldJump = false;
                            IsTryingToJump = false;
                            ElapsedTimeJumpHold = 0;
                        }
                    }
                    else
                    {
                        // Starts a jump on jump edges only when grounded or on a ladder, not
                        // crouching, and not told by UpdatePathLogic to wait.
                        if (!IsTryingToCrouch && !IgnoreJump)
                        {
                            IsTryingToJump = (type & WayEdgeType.Jump) == WayEdgeType.Jump
                                && (IsOnGround || IsOnLadder);
                            if (IsTryingToJump)
                            {
                                // Counts jump starts toward the same waypoint. Any frame in this
                                // branch that does not start a jump resets the count to 0.
                                if (Target == LastWayPoint)
                                    JumpCount++;
                                else
                                {
                                    JumpCount = 0;
                                }
                                LastWayPoint = Target;
                                // The fourth consecutive start toward the same node (count 0, 1,
                                // 2, 3) is cancelled. ElapsedPathTime is pushed past the budget so
                                // UpdatePathLogic treats the edge as timed out.
                                if (JumpCount > 2)
                                {
                                    JumpCount = 0;
                                    LastWayPoint = null;
                                    IsTryingToJump = false;
                                    ElapsedPathTime = MaxPathTime + 1;
                                }
                                else
                                {
                                    float maxjh = Vector2.Distance(Position, Target.Position);
                                    // The hold time grows with distance to the target: 300 units
                                    // hold for 1.5 s.
                                    MaxJumpHold = maxjh / 200;

                                    HoldJump = true;
                                }
                            }
                            else
                            {
                                JumpCount = 0;
                            }

                        }
                    }

                    // On a ladder without jumping, the bot moves only vertically toward the
                    // target's height.
                    if (IsOnLadder && !IsTryingToJump)
                    {

                        Heading.X = 0;
                        if (Position.Y > Target.Position.Y)
                        {
                            Heading.Y = -1;
                        }
                        else if (Position.Y < Target.Position.Y)
                        {
                            Heading.Y = 1;
                        }
                        else
                        {
                            Heading.Y = 0;
                        }
                    }
                    else
                    {
                        // Off water, the horizontal heading is pushed to full speed beyond ±0.1,
                        // and values in between are left as they are. While chasing a seen target
                        // with Life under 80, it drops to half speed.
                        if (!((type & WayEdgeType.Swim) == WayEdgeType.Swim))
                        {
                            if (IsTryingToJump)
                            {
                                if (Heading.X > 0.1)
                                {
                                    Heading.X = 1;
                                }
                                else
                                if (Heading.X < -0.1)
                                {
                                    Heading.X = -1;
                                }
                            }
                            else
                            {
                                if (Heading.X > 0.1)
                                {
                                    if (IseeTarget && Life < 80 && StateMachineBehavior.CurrentState.State == AIState.Chase)
                                        Heading.X = 0.5f;
                                    else
                                    Heading.X = 1;
                                }
                                else
                                    if (Heading.X < -0.1)
                                {
                                    if (IseeTarget && Life <80 && StateMachineBehavior.CurrentState.State == AIState.Chase)
                                        Heading.X = -0.5f;
                                    else
                                    Heading.X = -1;
                                }
                            }
                        }
                        else
                        {
                            // While swimming, the bot aims where it swims.
                            Aim = Heading;
                        }
                    }

                    //trying to make bot face the direction he is going in when not on a enemy target
                    if ((EnemyTarget == null || AimIsHeading) && !((type & WayEdgeType.Swim) == WayEdgeType.Swim))
                    {
                        // Recomputes the path-facing aim from the Current-to-Target waypoint angle
                        // every 0.3 s when AimIsHeading is set, or every 1 s otherwise. Between
                        // recomputations the saved direction is reused, which keeps the aim from
                        // jittering.
                        if (TimeHeadingInDirection > 0.3f && AimIsHeading || TimeHeadingInDirection > 1)
                        {
                            if (Target != null)
                            {
                                TimeHeadingInDirection = 0;
                                float anglea = Utility.AngleBetweenVectors(Current.Position, Target.Position);
                                Aim = Utility.RadiansToVector2(anglea);
                                savedheading = Aim;
                            }
                        }
                        else
                        {
                            Aim = savedheading;
                            TimeHeadingInDirection += Elapsed;
                        }
                    }
                }
            }
            // Always rebuilt, so intents cleared at the start of UpdateAI reach the soldier even
            // when the bot is idle.
            Input = new SoldierInput(Heading, Aim, IsTryingToJump, IsTryingToCrouch, IsTryingToFire,
                IsTryingToReload, IsTryingToChangeWeapon, IsTryingToRoll, IsTryingToThrowGrenade,
               isTryingToMelee,
               false);
        }

        /// <summary>
        /// Casts a segment from the head to Position1 against category-1 collision polygons,
        /// passing the bot's first body polygon. Any hit means no line of sight. When checks are
        /// not allowed, the last stored result is returned, so visibility can lag until the next
        /// allowed frame, and it starts as false.
        /// </summary>
        private bool CheckVisiblity(Vector2 Position1)
        {
            if (AllowVisiblityCheck)
            {
  
                float dis1 = 0;
                Discord.Collisions.Segment wallChecker1 = new Discord.Collisions.Segment();
                wallChecker1.P1 = Head.WorldPosition;
                wallChecker1.P2 = Position1;
                
                Vector2 n1 = Vector2.Zero;
                Discord.Collisions.Polygon hitPo1 = GlobalShare.CollisionEngine.RaycastOne(wallChecker1, out dis1, out n1, Body.Polygons[0], Discord.Collisions.CollisionCatagory.Cat1);
                if (hitPo1 != null)
                {
                    Storedvisiblity = false;
                    return false;
                }
                else
                {
                    Storedvisiblity = true;
                    return true;
                }
            }
            else
            {
                return Storedvisiblity;
            }
            
        }

         
        public void DrawDebug(SpriteBatch sb)
        { 
        }

        /// <summary>
        /// Routes to the waypoint nearest a world position. Current is re-snapped if the bot is
        /// more than 50 from it. If start and goal are the same node, the gate is reopened and
        /// movement stops. Otherwise Dijkstra fills Path and the gate stays closed. A null Current
        /// returns false with the gate already closed.
        /// </summary>
        public bool FindTarget(Vector2 position)
        {

            if (AllowedPathFinds)
            {
                AllowedPathFinds = false;
                if (Current == null) return false;
                if (Vector2.Distance(Current.Position, Position) > 50)
                {
                    Current = _AIManager.FindNearestNode(this);
                    if (Current == null) return false;
                }
                Target = _AIManager.FindNearestNode(position);
                if (Target == null) return false;
                TargetPosition = Target.Position;
                if (Current.ID == Target.ID)
                {
                    AllowedPathFinds = true;
                    IsTryingToMove = false;
                    return true;
                }
                else
                {
                    _AIManager.DijkstaAlgorithm.Find(Current.ID, Target.ID, ref Path);
                    SetupPathLogic();
                    return true;
                }
            }
            else return false;
        }

        /// <summary>
        /// Routes to the waypoint nearest EnemyTarget. It uses the same re-snap and same-node
        /// handling as FindTarget.
        /// </summary>
        public bool FindEnemyTarget()
        {

            if (AllowedPathFinds)
            {
                if (Current == null) return false;
                AllowedPathFinds = false;
                if (Vector2.Distance(Current.Position, Position) > 50)
                {
                    Current = _AIManager.FindNearestNode(this);
                }
                Target = _AIManager.FindNearestNode(EnemyTarget);
                if (Target == null) return false;
                TargetPosition = Target.Position;
                if (Current.ID == Target.ID)
                {
                    IsTryingToMove = false;
                    AllowedPathFinds = true;
                    return true;
                }
                else
                {
                    _AIManager.DijkstaAlgorithm.Find(Current.ID, Target.ID, ref Path);
                    SetupPathLogic();
                    return true;
                }
            }
            else return false;
        }

        /// <summary>
        /// Retreats away from the enemy's side by walking a random number of neighbor hops to the
        /// left or right. Moving right also requires an EnemyTarget. It returns true only when no
        /// new path is needed, with the gate reopened. After issuing a path, or when the gate is
        /// closed or Current is null, it returns false.
        /// </summary>
        public bool MoveBack(WayEdgeType type)
        {
            if (AllowedPathFinds)
            {
                if (Current == null) return false;
                AllowedPathFinds = false;
                if (Vector2.Distance(Current.Position, Position) > 50)
                {
                    Current = _AIManager.FindNearestNode(this);
                }

                WayPoint WayPoint = null;
                if (WhatSideIsTarget == Facing.Right)
                {
                    WayPoint = GoWayPointLeft();
                }
                else
                {
                        if (EnemyTarget != null)
                        {
                            WayPoint = GoWayPointRight();
                        }
                
                }

                uint id = 0;
                if (WayPoint != null)
                {
                    id = WayPoint.ID;
                }
                else
                {
                    AllowedPathFinds = true;
                    return true;
                }
                if (Current.ID == id)
                {
                    AllowedPathFinds = true;
                    return true;
                }
                _AIManager.DijkstaAlgorithm.Find(Current.ID, id, ref Path);
                // Target is taken from the top of the Path stack that Dijkstra just filled.
                Target = _AIManager.WayPointsById[Path.Peek()];
                SetupPathLogic();
            }
            return false;
        }

        /// <summary>
        /// Routes to a given waypoint. When already there, it returns true without reopening the
        /// gate. If Dijkstra yields an empty path, Target is left unchanged but the method still
        /// reports true.
        /// </summary>
        public bool GotoWaypoint(WayPoint point)
        {
            if (AllowedPathFinds)
            {
                if (Current == null) return false;
                AllowedPathFinds = false;
                if (Current.ID == point.ID)
                {
                    return true;
                }

                _AIManager.DijkstaAlgorithm.Find(Current.ID, point.ID, ref Path);

                if (Path.Count > 0)
                {

                    Target = _AIManager.WayPointsById[Path.Peek()];
                    SetupPathLogic();
                }

                return true;


            }
            else return false;
        }

        /// <summary>
        /// Picks a random hop limit and walks left from Current with RecursiveFindLeft.
        /// </summary>
        private WayPoint GoWayPointLeft()
        {
            var n = Utility.RandomBetween(1, 5);
            return RecursiveFindLeft(Current, 0, n);
        }
        /// <summary>
        /// Mirror of GoWayPointLeft toward larger X.
        /// </summary>
        private WayPoint GoWayPointRight()
        {
            var n = Utility.RandomBetween(1, 5);
            return RecursiveFindRight(Current, 0, n);
        }

        /// <summary>
        /// Routes to a random waypoint from the facing list of the given edge type. An empty
        /// resulting path returns true without changing Target. Both branches index the list with
        /// RandomBetween(0, count), so the list for that type and facing needs entries.
        /// </summary>
        public bool FindSpotRandom(WayEdgeType type, Facing x)
        {
            if (AllowedPathFinds)
            {
                if (Current == null) return false;
                AllowedPathFinds = false;

                int num = -1;
                if (x == Facing.Left)
                {
                    int j =
                     _AIManager.WayEdgeTypeLib.Edges[type].FacingLeftList.Count;
                    num = Utility.RandomBetween(0, j);

                    _AIManager.DijkstaAlgorithm.Find(Current.ID,
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingLeftList[num].ID, ref Path);
                }
                else
                {
                    int j =
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingRightList.Count;
                    num = Utility.RandomBetween(0, j);

                    _AIManager.DijkstaAlgorithm.Find(Current.ID,
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingRightList[num].ID, ref Path);
                }

                if (num == -1) return true;

                if (Path.Count == 0) return true;

                Target = _AIManager.WayPointsById[Path.Peek()];

                SetupPathLogic();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Steps from node to node through the first neighbor with a smaller X. After more than
        /// MaxTimes steps it returns that neighbor, and at a dead end it returns the node reached.
        /// For example, with MaxTimes 2, steps one and two recurse and step three returns, so there
        /// are at most MaxTimes + 1 hops. With no left neighbor at all, it returns the start node.
        /// </summary>
        WayPoint RecursiveFindLeft(WayPoint current, int currentTimes, int MaxTimes)
        {
            if (current == null) return null;
            for (int i = 0; i < current.Neighbors.Count; i++)
            {
                var p = current.Neighbors[i];
                if (p.Position.X < current.Position.X)
                {
                    currentTimes++;
                    if (currentTimes > MaxTimes)
                        return p;
                    return RecursiveFindLeft(p, currentTimes, MaxTimes);
                }
            }
            return current;
        }

        /// <summary>
        /// Same walk as RecursiveFindLeft, following the first neighbor with a larger X.
        /// </summary>
        WayPoint RecursiveFindRight(WayPoint current, int currentTimes, int MaxTimes)
        {
            if (current == null) return null;
            for (int i = 0; i < current.Neighbors.Count; i++)
            {
                var p = current.Neighbors[i];
                if (p.Position.X > current.Position.X)
                {
                    currentTimes++;
                    if (currentTimes > MaxTimes)
                        return p;
                    return RecursiveFindRight(p, currentTimes, MaxTimes);
                }
            }
            return current;
        }

        /// <summary>
        /// Same selection as FindSpotRandom. Here the gate is cleared before the null check on
        /// Current.
        /// </summary>
        public bool FindCoverSpotRandom(WayEdgeType type, Facing x)
        {
            if (AllowedPathFinds)
            {
                AllowedPathFinds = false;

                int num = -1;
                if (Current == null) return false;
                if (x == Facing.Left)
                {
                    int j =
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingLeftList.Count;
                    num = Utility.RandomBetween(0, j);

                    _AIManager.DijkstaAlgorithm.Find(Current.ID,
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingLeftList[num].ID, ref Path);
                }
                else
                {
                    int j =
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingRightList.Count;
                    num = Utility.RandomBetween(0, j);

                    _AIManager.DijkstaAlgorithm.Find(Current.ID,
                    _AIManager.WayEdgeTypeLib.Edges[type].FacingRightList[num].ID, ref Path);
                }

                if (num == -1) return true;

                if (Path.Count == 0) return true;

                Target = _AIManager.WayPointsById[Path.Peek()];

                SetupPathLogic();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the KillFloor edge type for the cover search.
        /// </summary>
        public void FindCoverSpot()
        {

            FindCoverSpot(WayEdgeType.KillFloor);
        }
        /// <summary>
        /// Picks a cover waypoint on the side opposite the enemy, measuring height separation from
        /// the enemy's position, or from the bot's own when there is no target. It saves the side
        /// it fled from in LastFacing. When nothing is found or the bot is already there, the gate
        /// is reopened and it returns true.
        /// </summary>
        public bool FindCoverSpot(WayEdgeType type)
        {

            if (AllowedPathFinds)
            {
                AllowedPathFinds = false;
                LastFacing = WhatSideIsTarget;
                if (Current == null) return false;
                if (Vector2.Distance(Current.Position, Position) > 50)
                {
                    Current = _AIManager.FindNearestNode(this);
                }

                WayPoint WayPoint = null;
                if (WhatSideIsTarget == Facing.Right)
                {
                    if (EnemyTarget != null)
                    {
                        WayPoint = RecursiveFindLeft(_AIManager, Current, EnemyTarget.Position, type);
                    }
                    else
                    {
                        WayPoint = RecursiveFindLeft(_AIManager, Current, Position, type);
                    } 
                }
                else
                {
                    if (EnemyTarget != null)
                    {
                        WayPoint = RecursiveFindRight(_AIManager, Current, EnemyTarget.Position, type);
                    }
                    else
                    {
                        WayPoint = RecursiveFindRight(_AIManager, Current, Position, type);
                    }
                }

                uint id = 0;
                if (WayPoint != null)
                {
                    id = WayPoint.ID;
                }
                else
                {
                    AllowedPathFinds = true;
                    return true;
                }
                if (Current.ID == id)
                {
                    AllowedPathFinds = true;
                    return true;
                }

                _AIManager.DijkstaAlgorithm.Find(Current.ID, id, ref Path);
                Target = _AIManager.WayPointsById[Path.Peek()];
                SetupPathLogic();
            
                return true;

            }
            else return false;
        }

        /// <summary>
        /// Routes to a random waypoint from the manager. If that is the current node, it returns
        /// true with the gate still closed.
        /// </summary>
        public bool GetRandomNode()
        {
            if (AllowedPathFinds)
            {
                if (Current == null)
                {
                    return false;
                } 

                AllowedPathFinds = false;
                uint id = _AIManager.GetRandomWayPoint().ID;

                if (Current.ID == id) return true;

                _AIManager.DijkstaAlgorithm.Find(Current.ID, id, ref Path);
                Target = _AIManager.WayPointsById[Path.Peek()];
                SetupPathLogic();

                return true;
            }
            else return false;

        }

        /// <summary>
        /// Single pass over the left-facing waypoints of the edge type. A node to the right of
        /// Current scores its plain distance. A node at or left of Current qualifies only if its
        /// height differs from Enemy by more than 400, and it is penalized by 4000. For example, a
        /// right node 5000 away loses to a left node 300 away with a 500 height gap (4300). It
        /// returns null if nothing scores under 999999.
        /// </summary>
        public static WayPoint RecursiveFindRight(AIManager AiManger, WayPoint Current, Vector2 Enemy, WayEdgeType wayEdgeType)
        {
            if (Current == null) return null;
            WayPoint BestNode = null;
            float BestDistance = 999999;
            for (int i = 0; i < AiManger.WayEdgeTypeLib.Edges[wayEdgeType].FacingLeftList.Count; i++)
            {
                WayPoint p = AiManger.WayEdgeTypeLib.Edges[wayEdgeType].FacingLeftList[i];
                if (p == Current)
                {
                    continue;
                }
                float d = 0;
                // Absolute vertical gap between the candidate and the enemy point.
                if (p.Position.Y > Enemy.Y)
                {
                    d = p.Position.Y - Enemy.Y;
                }
                else
                {
                    d = Enemy.Y - p.Position.Y;
                }
                if (p.Position.X > Current.Position.X)
                {
                    float f = Vector2.Distance(p.Position, Current.Position);
                    if (f < BestDistance)
                    {
                        BestDistance = f;
                        BestNode = p;
                    }
                }
                else
                {
                    if (d > 400)
                    {
                        float f = Vector2.Distance(p.Position, Current.Position);
                        f += 4000;
                        if (f < BestDistance)
                        {
                            BestDistance = f;
                            BestNode = p;
                        }
                    }
                }
            }

            return BestNode;
        }
        
        /// <summary>
        /// Mirror of the right-side search. It scans right-facing waypoints, prefers nodes with a
        /// smaller X than Current, and accepts other nodes only with more than 400 of height
        /// separation from Enemy and a 4000 penalty.
        /// </summary>
        public static WayPoint RecursiveFindLeft(AIManager AiManger, WayPoint Current, Vector2 Enemy, WayEdgeType wayEdgeType)
        {
            WayPoint BestNode = null;
            float BestDistance = 999999;
            if (Current == null) return null;
            for (int i = 0; i < AiManger.WayEdgeTypeLib.Edges[wayEdgeType].FacingRightList.Count; i++)
            {
                WayPoint p = AiManger.WayEdgeTypeLib.Edges[wayEdgeType].FacingRightList[i];
                if (p == Current)
                {
                    continue;
                }
                float d = 0;
                if (p.Position.Y > Enemy.Y)
                {
                    d = p.Position.Y - Enemy.Y;
                }
                else
                {
                    d = Enemy.Y - p.Position.Y;
                }

                // Nodes to the left score their plain distance, so with no large-gap exception any
                // left node beats every penalized node closer than 4000.
                if (p.Position.X < Current.Position.X)
                {
                    float f = Vector2.Distance(p.Position, Current.Position);
                    if (f < BestDistance)
                    {
                        BestDistance = f;
                        BestNode = p;
                    }
                }
                else
                {
                    if (d > 400)
                    {
                        float f = Vector2.Distance(p.Position, Current.Position);
                        f += 4000;
                        if (f < BestDistance)
                        {
                            BestDistance = f;
                            BestNode = p;
                        }
                    }
                }

            }
            // Null when the list is empty, holds only Current, or no candidate qualified.
            return BestNode;
        }
    }
}
