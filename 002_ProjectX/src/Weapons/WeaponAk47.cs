/*
 * Fires the AK as a three-round burst. Fire starts a burst with one shot, and UpdateReadyState
 * fires the remaining rounds on a timer. Both go through AKFire, which spends ammo, applies spread
 * that depends on stance, and spawns the projectile and effects. The burstfire, burstcount and
 * elapsedBurstTime fields carry a burst across frames. Reload, PutAway and CleanUp clear them
 * through resetburst so an interrupted burst does not resume.
 */
namespace ProjectX.Weapons
{
    using Audio;
    using Discord;
    using Discord.Particles;
    using Discord.SkeletalAnimation;
    using Graphics.Debris;
    using Microsoft.Xna.Framework;
    using ProjectX.Gameplay.Soldier;
    using System;

    // ReSharper disable once InconsistentNaming
    public class WeaponAk47 : Rifle
    {
        private readonly Discord.SkeletalAnimation.Animation _akreload;

        /// <summary>
        /// Seconds accumulated since the last burst round; UpdateReadyState fires the next round
        /// once this passes 0.09 and then zeroes it.
        /// </summary>
        private float elapsedBurstTime;

        /// <summary>
        /// True from the first round of a burst until resetburst runs; while set, Fire ignores new
        /// presses.
        /// </summary>
        private bool burstfire = false;
        /// <summary>
        /// Rounds fired in the current burst; Fire raises it from 0 to 1, and UpdateReadyState ends
        /// the burst once it reaches 3.
        /// </summary>
        private short burstcount = 0;

        public WeaponAk47(WeaponManager weaponmanager)
            : base(weaponmanager.SoldierData)
        {
            Recoil = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_ak_recoil.an"));
            Recoil.AnimationPlayType1 = AnimationPlayType.LoopNoReset;
            StandingAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_ak_aim.an"));
            CrouchedAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_ak_aim_crouched.an"));
            StandingReload = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/grunt_ak_reload.an"));
            CouchedReload = StandingReload;
            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_ak_getout.an"));
            _putAwayClimb = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_ak_getoutclimb.an"));
            Attachment = SoldierData.Skeleton.GetAttachment("ak");
            Melee = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_rifle_melee2.an"));
            WeaponType = ProjectX.Weapons.WeaponType.M4;
            SoundDryfire = "HK45_Dryfire";
            SoundFire = "m4_burst";
            SoundSlideOut = "M4_Slide_Out";
            SoundSlideIn = "M4_Slide_In";
            SoundChamber = "M4_Chamber";
            // With IsAuto false, a held trigger (wasFiring true) never starts another burst, so
            // each burst needs a fresh press.
            IsAuto = false;
            FireRate = 0f;
            Damage = 12f;
            AmmoMaxClip = 30;
            ZoomValue = 0.7f;
            AmmoMax = 90;
            Accruacy = 0.01f;
            ProjectileSpeed = 60f;
            FinishLoading();
        }

        public override void Fire(bool wasFiring)
        {
            // A held trigger or a burst still in progress blocks a new burst.
            if ((!IsAuto && wasFiring) || burstfire)
                return;

            // With an empty clip, the press reloads only when reserve ammo remains, and it plays
            // the dry-fire cue only on a fresh press.
            if (Ammo <= 0)
            {
                if (AmmoTotal > 0)
                    Reload();

                if (!wasFiring)
                    GlobalShare.AudioEngine.PlayCue(SoundDryfire, Soldier);
            }
            else if (FireTime >= 0.21)
            {
                // AKFire zeroes FireTime on each round, so a new burst can start only 0.21 after
                // the last round; the fire cue plays once per burst, not once per round.
                GlobalShare.AudioEngine.PlayCue("M4_Fire", Soldier);
                burstcount++;
                burstfire = true;
                AKFire(false);
            }
        }

        private void AKFire(bool wasFiring)
        {
            if (!IsAuto && wasFiring)
                return;
            
            var endLocation = Vector2.Zero;
            // A non-null result means the shot is resolved at once: the projectile is still
            // spawned, then killed at endLocation at the end of this method.
            var shouldShoot = CheckShoot(ref endLocation);

            FireTime = 0;
            Ammo--;

            if (!Recoil.Active)
                Recoil.Play(false);

            if (Soldier.IsLocal)
            {
                Soldier.ShakeCamera(new Vector2(-20f, -10), new Vector2(20f, 10f), new Vector2(10f, 10f), .5f);

                GlobalShare.HUD.UpdateAmmoClip();
            }

            // Remote human soldiers reseed their random generator from the seed carried in their
            // input, then clear it so each seed is applied once; local players and bots keep their
            // current sequence.
            if (!Soldier.IsLocal &!Soldier.IsBot)
            {
                if (Soldier.Input.Fire_Seed != 0)
                {
                    Soldier.RandomValues.Reinitialise(Soldier.Input.Fire_Seed);
                    Soldier.Input.Fire_Seed = 0;
                }
            }

            var acc = 1.0f;
            // Worked example with Accruacy 0.01: crouching gives 0.01 - 0.02 = -0.01, clamped to
            // 0, so there is no spread; walking gives 0.03, so the angle offset falls in [-0.03,
            // 0.03] radians; other states keep ±0.01.
            if (Accruacy > 0)
            {
                var accruacy = Accruacy;
                switch (Soldier.StateMachine.CurrentState.State)
                {
                    case Soldier_State.Crouching:
                        accruacy -= 0.02f;
                        if (accruacy < 0)
                            accruacy = 0;
                        break;
                    case Soldier_State.Walking:
                    accruacy += 0.02f;
                        break;
                }

                if (accruacy < 0)
                    accruacy = 0;

                acc = Utility.RandomBetween(Soldier.RandomValues, -accruacy, accruacy);
            }
            else
            {
                // When Accruacy is zero or negative, no stance adjustment is made and the raw
                // value bounds the offset.
                acc = Utility.RandomBetween(Soldier.RandomValues, -Accruacy, Accruacy);
            }

            // The random offset is added to the right-hand bone angle before that angle is turned
            // into a direction.
            AimingVector = Utility.RadiansToVector2(Soldier.RightHand.Rotation + acc);

            if (Soldier.FacingDirection == Facing.Left)
            {
                AimingVector.X = -AimingVector.X;
            }

            var origin = Muzzle.WorldPosition;

            var projectile = GlobalShare.ProjectileManager.GetProjectile();

            // The size argument is passed only when ProjectileSize exceeds 1; otherwise the
            // shorter Initialize overload is used.
            if (ProjectileSize > 1)
                projectile.Initialize(Soldier, origin, AimingVector * ProjectileSpeed, Range, WeaponType, ProjectileSize);
            else
            {
                projectile.Initialize(Soldier, origin, AimingVector * ProjectileSpeed, Range, WeaponType);
            }

            IsFiring = true;

            var rotation = Soldier.RightHand.Rotation;

            // The casing direction uses the hand angle without spread, negated when facing left,
            // plus -1.5 to -1.6 radians.
            if (Soldier.FacingDirection == Facing.Left)
            {
                rotation = -rotation;
            }

            // Casings appear only for visible soldiers, and only for shots that travel as
            // projectiles rather than being resolved at once.
            if (Soldier.Visible && shouldShoot == null)
            {
                var frdfwe = Utility.RadiansToVector2(-Utility.RandomBetween(1.5f, 1.6f) + rotation);
                DebrisManagment.SpawnDebris(Ejection.WorldPosition, frdfwe, DebrisType.GoldShell);
            }

            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.MuzzleFlash, Muzzle);

            if (shouldShoot != null)
                projectile.ImmediateKill(endLocation, shouldShoot);
        }

        public override void Reload()
        {
            // Clearing the burst first keeps UpdateReadyState from firing leftover rounds during
            // the reload.
            resetburst();
            base.Reload();
        }

        /// <summary>
        /// PutAway plays no put-away animation here; it accepts only the Ready state and just
        /// switches to PuttingAway.
        /// </summary>
        public override void PutAway()
        {
            if (State != WeaponState.Ready)
                return;

            resetburst();
            AnchoredPoint = false;

            State = WeaponState.PuttingAway;
        }

        public override void GetOut()
        {
            State = WeaponState.GettingOut;

            PutAwayAnimation.PlayPriorityReverse();
        }

        public override void CleanUp()
        {
            resetburst();
            base.CleanUp();
        }

        /// <summary>
        /// Moves the weapon to the holster on the first put-away tick instead of waiting for an
        /// animation frame.
        /// </summary>
        protected override void PuttingAway()
        {
            if (Attachment.CurrentMountPoint != Holster)
                Attachment.CurrentMountPoint = Holster;

            base.PuttingAway();
        }

        private void resetburst()
        {
            elapsedBurstTime = 0;
            burstfire = false;
            burstcount = 0;
        }

        public override void UpdateReadyState(float elapsedTime)
        {
            if (burstfire)
            {
                // Example: the press at time 0 fires round 1; more than 0.09 later round 2 fires,
                // then round 3, and on the next interval burstcount is 3, so the burst resets. An
                // empty clip ends the burst early.
                elapsedBurstTime += elapsedTime;
                if (elapsedBurstTime > .09f)
                {
                    elapsedBurstTime = 0;
                    if (burstcount >= 3 || Ammo <= 0)
                    {
                        resetburst();
                    }
                    else
                    {
                        burstcount++;
                        AKFire(false);
                    }
                }
            }
            // The base ready-state update runs every frame, whether or not a burst is active.
            base.UpdateReadyState(elapsedTime);
        }
        protected override void GettingOut()
        {
            base.GettingOut();

            // The weapon switches to the hand mount when the reversed put-away animation reaches
            // frame 4.
            if (PutAwayAnimation.CurrentFrame == 4)
            {
                if (Attachment.CurrentMountPoint != Hand)
                    Attachment.CurrentMountPoint = Hand;
            }
           

            if (!PutAwayAnimation.Active)
            {
                State = WeaponState.Ready;
                // When the draw ends, the weapon becomes Ready with the aim animation at its
                // midpoint tick, for example 30 for a 60-tick aim.
                CurrentTick = CurrentAim.TotalTicks / 2f;
            }
        }
    }
}
