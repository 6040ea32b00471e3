/*
 * Drives a pair of pistols as one infinite-ammo weapon. Fire alternates between the main gun and a
 * second gun in the left hand; both share one 18-round clip, and each spawns its own projectile,
 * casing and muzzle effect. BeginReload drops both clips as debris. Reloading then walks a stage
 * counter through the reload ticks to play slide and chamber sounds and restore each clip in turn.
 * The second attachment follows the main one through holster, left-hand and draw moves, and
 * CleanUp returns the clips, chamber animations and second gun to rest.
 */
namespace ProjectX.Weapons
{
    using Audio;
    using Discord;
    using Discord.Particles;
    using Discord.SkeletalAnimation;
    using Graphics.Debris;
    using Gameplay.Soldier;

    using Microsoft.Xna.Framework;

    // glock
    // ReSharper disable once InconsistentNaming
    public class WeaponGlock : Weapon
    {
        //muzzle position from barrel and slide
        private readonly Bone Muzzle2;

        //clips
        private readonly Bone _clip1;

        /// <summary>
        /// Clip bones of the main and second gun; their textures are hidden from BeginReload until
        /// the matching reload stage while debris copies fall.
        /// </summary>
        private readonly Bone _clip2;

        //left hand ejections
        private readonly Bone _ejection2;

        //anims
        private readonly Animation _glockChamber1;

        /// <summary>
        /// Chamber animations for each gun, loaded from the same file onto separate skeletons so
        /// each slide moves on its own.
        /// </summary>
        private readonly Animation _glockChamber2;
         
        //left hand mount points
        private readonly MountPoint _lHand;

        /// <summary>
        /// Second pistol attachment: the constructor mounts it on the holster, and GetOut and
        /// GetOutClimb move it to the left-hand mount.
        /// </summary>
        private readonly Attachment glock2;

        /// <summary>
        /// Selects which gun fires next; it starts false, so the first shot comes from the second
        /// gun, and shots alternate after that.
        /// </summary>
        private bool Hand1;

        private float _resetTime;

        /// <summary>
        /// Reload progress marker from 0 to 6; each value is passed once, so every reload sound
        /// plays a single time per reload.
        /// </summary>
        private int Stages = 0;



        // ReSharper restore InconsistentNaming
        public WeaponGlock(WeaponManager weaponmanager)
            : base(weaponmanager.SoldierData)
        {
            InfiniteAmmo = true;

            Recoil = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/striker_glock_fire.an"));
            Recoil.AnimationPlayType1 = AnimationPlayType.LoopNoReset;
            StandingAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/striker_glock_aim.an"));
            CrouchedAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/striker_glock_aim.an"));
            StandingReload = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/striker_glock_reload.an"));
            CouchedReload = StandingReload;
            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_getout.an"));

            // Initalise

            Attachment = SoldierData.Skeleton.GetAttachment("Glock");
            glock2 = SoldierData.Skeleton.GetAttachment("Glock2");



            _clip1 = Attachment.Skeleton1.RootBone.GetChild(BoneType.Clip);
            _clip2 = glock2.Skeleton1.RootBone.GetChild(BoneType.Clip);
            _lHand = glock2.GetMountPoint("LHand");
            Muzzle2 = glock2.Skeleton1.RootBone.GetChild(BoneType.Muzzle);
            _ejection2 = glock2.Skeleton1.RootBone.GetChild(BoneType.Ejection);

            _glockChamber1 = xml.OpenAnimation(Attachment.Skeleton1, Utility.GetXMLPath("Content/Animations/glock_chamber.an"));
            _glockChamber2 = xml.OpenAnimation(glock2.Skeleton1, Utility.GetXMLPath("Content/Animations/glock_chamber.an"));

            Melee = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_rifle_melee.an"));

            // Set up weapon data
            Holster = Attachment.GetMountPoint("Holster");
            // The second gun starts holstered, on the main gun's holster mount point.
            glock2.CurrentMountPoint = Holster;
            SoundDryfire = "Autoglock_Dryfire";
            SoundFire = "Autoglock_Fire";

            SoundSlideOut = "Autoglock_Slide_Out";
            SoundSlideIn = "Autoglock_Slide_In";

            SoundChamber = "Autoglock_Chamber";


            // Automatic at 0.07 between shots, split across both guns, so each gun fires every
            // 0.14 while the trigger is held.
            IsAuto = true;
            FireRate = 0.07f;
            AmmoMaxClip = 18;
            ZoomValue = 0.88f;
            Damage = 7f;
            Accruacy = 0.07f;
            WeaponType = ProjectX.Weapons.WeaponType.Autoglock;

            FinishLoading();
        }

        public override void Fire(bool wasFiring)
        {
            // Until FireRate has passed since FireTime was last reset, a call only clears
            // IsFiring.
            if (!(FireTime >= FireRate))
            {
                IsFiring = false;
                return;
            }

            var endLocation = Vector2.Zero;
            var shouldShoot = CheckShoot(ref endLocation);

            // FireTime is reset before the ammo check, so with an empty clip the reload and
            // dry-fire attempt also wait for FireRate.
            FireTime = 0;

            if (Ammo <= 0)
            {
                // Currently can only shoot 18
                Reload();

                // The dry-fire cue plays only on a fresh press, not while the trigger is held.
                if (!wasFiring)
                    GlobalShare.AudioEngine.PlayCue(SoundDryfire, Soldier);

                return;
            }

            Ammo--;

            if (!Recoil.Active)
                Recoil.Play(false, 1.4f);

            if (Soldier.IsLocal)
                GlobalShare.HUD.UpdateAmmoClip();

            // With a gamepad, the aim comes from the soldier's aim vector; a zero vector falls
            // back to straight left or right, depending on facing.
            if (GlobalShare.IsGamepad)
            {
                AimingVector = SoldierData.Soldier.AimVector;

                if (AimingVector.X == 0 && AimingVector.Y == 0)
                {
                    if (Soldier.FacingDirection == Facing.Left)
                    {
                        AimingVector.X = -1;
                    }
                    else
                    {
                        AimingVector.X = 1;
                    }
                }
            }
            else
            {
                // With mouse aiming, the direction comes from the right-hand rotation, mirrored
                // horizontally when facing left.
                AimingVector = Utility.RadiansToVector2(Soldier.RightHand.Rotation);

                if (Soldier.FacingDirection == Facing.Left)
                {
                    AimingVector.X = -AimingVector.X;
                }
            }

            // Ejection points
            var rotation = Soldier.RightHand.Rotation;

            // Both guns share one casing direction: the hand angle, negated when facing left, plus
            // -1.5 to -1.6 radians.
            if (Soldier.FacingDirection == Facing.Left)
            {
                rotation = -rotation;
            }
            var frdfwe = Utility.RadiansToVector2(-Utility.RandomBetween(1.5f, 1.6f) + rotation);

            if (Hand1)
            {
                // Fire 1
                Hand1 = false;

                // Fire projectiles from hand 1

                var origin = Muzzle.WorldPosition;
                // Only the main gun's shot gets jitter: up to ±0.01 on X and ±Accruacy (0.07) on
                // Y, added before the vector is scaled by ProjectileSpeed.
                AimingVector.X += Utility.RandomBetween(-0.01f, 0.01f);
                AimingVector.Y += Utility.RandomBetween(-Accruacy, Accruacy);

                var projectile = GlobalShare.ProjectileManager.GetProjectile();
                projectile.Initialize(Soldier, origin, AimingVector  * ProjectileSpeed, Range, WeaponType);

                // The casing and muzzle effect appear only for visible soldiers, and only for
                // shots that CheckShoot did not resolve at once.
                if (Soldier.Visible && shouldShoot == null)
                {
                    DebrisManagment.SpawnDebris(Ejection.WorldPosition, frdfwe, DebrisType.GoldShell);

                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, Muzzle);
                }

                _glockChamber1.Play();
                // A non-null CheckShoot result kills the projectile at endLocation straight away.
                if (shouldShoot != null)
                    projectile.ImmediateKill(endLocation, shouldShoot);
            }
            else
            {
                // Fire 2
                Hand1 = true;
               

                var origin = Muzzle2.WorldPosition;

                var projectile = GlobalShare.ProjectileManager.GetProjectile();

                // The second gun aims along the rotation of the left-hand mount point's anchor, so
                // gamepad aim and jitter do not affect it.
                var faceDir = _lHand.AnchorPoint.Rotation;
                var cod = Utility.RadiansToVector2(faceDir);

                if (SoldierData.Soldier.FacingDirection == Facing.Left)
                {
                    cod.X = -cod.X;
                }

                projectile = GlobalShare.ProjectileManager.GetProjectile();

                projectile.Initialize(Soldier, origin, cod * ProjectileSpeed, Range, WeaponType);

                if (Soldier.Visible && shouldShoot == null)
                {
                    DebrisManagment.SpawnDebris(_ejection2.WorldPosition, frdfwe, DebrisType.GoldShell);

                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, Muzzle2);
                }

                _glockChamber2.Play();
                if (shouldShoot != null)
                    projectile.ImmediateKill(endLocation, shouldShoot);
            }
            // IsFiring and the fire cue are set once per call, whichever gun fired.
            IsFiring = true;

          
            GlobalShare.AudioEngine.PlayCue(SoundFire, Soldier);
        }

        /// <summary>
        /// Starts a reload: both clips fall as debris and are hidden, both chamber animations start
        /// from a midpoint tick, and the local player's HUD pie is shown.
        /// </summary>
        public override void BeginReload()
        {

            DebrisManagment.SpawnDebris(_clip2.WorldPosition, new Vector2(Utility.RandomBetween(-0.2f, 0.6f), 0.1f), _clip2, 5, 16);
            DebrisManagment.SpawnDebris(_clip1.WorldPosition, new Vector2(Utility.RandomBetween(-0.2f, 0.6f), 0.1f), _clip1, 5, 16);
            _clip1.HasTexture = false;
            _clip2.HasTexture = false;

           
            CurrentReload.Play();
            _glockChamber1.Play(_glockChamber1.TotalTicks / 2, true);
            _glockChamber2.Play(_glockChamber1.TotalTicks / 2, true);

            AimToReloadPosition = false;

            // Resetting the stage lets Reloading replay its sounds for this reload.
            Stages = 0;

            
            
            if (Soldier.IsLocal)
            {
                // The pie angle is the elapsed fraction of the reload animation.
                GlobalShare.HUD.Pie.Angle = CurrentReload.CurrentTick / CurrentReload.TotalTicks;

                GlobalShare.HUD.Pie.Visible = true;
            }
        }

        protected override void Reloading()
        {
            if (Soldier.IsLocal)
            {
                GlobalShare.HUD.Pie.Angle = CurrentReload.CurrentTick / CurrentReload.TotalTicks;
            }


            // Before ticks 55 and 60 respectively, the chamber animations restart at their
            // midpoint on each call, holding that pose until their chamber stage.
            if (CurrentReload.CurrentTick < 55)
                _glockChamber1.Play(_glockChamber1.TotalTicks / 2, false);
            if (CurrentReload.CurrentTick < 60)
                _glockChamber2.Play(_glockChamber2.TotalTicks / 2, false);

            // Stages 0 to 1 and 1 to 2 can both advance in one call because the first check is a
            // separate if; after that, the else-if chain advances at most one stage per call.
            if (CurrentReload.CurrentTick > 5 && Stages == 0)
            {
                GlobalShare.AudioEngine.PlayCue(SoundSlideOut, Soldier);
                Stages = 1;
                // Clip is coming off
            }
            if (CurrentReload.CurrentTick > 10 && Stages == 1)
            {
                GlobalShare.AudioEngine.PlayCue(SoundSlideOut, Soldier);
                Stages = 2;
            }
            else if (CurrentReload.CurrentTick > 40 && Stages == 2)
            {
                // After tick 40 the main clip reappears with a slide-in cue; the second clip
                // follows on the next call, since tick 20 has already passed.
                _clip1.HasTexture = true;
                GlobalShare.AudioEngine.PlayCue(SoundSlideIn, Soldier);
                Stages = 3;
            }
            else if (CurrentReload.CurrentTick > 20 && Stages == 3)
            {
                _clip2.HasTexture = true;
                GlobalShare.AudioEngine.PlayCue(SoundSlideIn, Soldier);
                Stages = 4;
            }
            else if (CurrentReload.CurrentTick > 55 && Stages == 4)
            {
                // After tick 55, the main gun's chamber animation plays on with the chamber cue.
                _glockChamber1.Play(false);
                GlobalShare.AudioEngine.PlayCue(SoundChamber, Soldier);
                Stages = 5;
            }
            else if (CurrentReload.CurrentTick == 60 && Stages == 5)
            {
                // This last stage advances only on a call where the tick equals exactly 60.
                _glockChamber2.Play(false);
                GlobalShare.AudioEngine.PlayCue(SoundChamber, Soldier);
                Stages = 6;
            }



            base.Reloading();
        }

        public override void Sleep()
        {
            // While asleep the main gun sits on the left-hand mount point; WakeUp returns it to
            // the hand.
            Attachment.CurrentMountPoint = _lHand;
            base.Sleep();
        }

        public override void WakeUp()
        {
            Attachment.CurrentMountPoint = Hand;
            base.WakeUp();
        }

        public override void PutAway()
        {
            if (State != WeaponState.Ready)
                return;

            // Both guns go to the holster at once, without waiting for an animation frame.
            Attachment.CurrentMountPoint = Holster;
            glock2.CurrentMountPoint = Holster;

            State = WeaponState.PuttingAway;
        }

        public override void GetOut()
        {
            State = WeaponState.GettingOut;

            // The second gun moves to the left hand at the start of the draw; the main gun waits
            // until the animation ends.
            glock2.CurrentMountPoint = _lHand;

            PutAwayAnimation.PlayPriorityReverse();
        }

        public override void CleanUp()
        {
            _glockChamber1.Stop();
            _glockChamber2.Stop();
            // Clips left hidden by an interrupted reload are shown again.
            _clip1.HasTexture = true;
            _clip2.HasTexture = true;

            if (glock2.CurrentMountPoint != Holster)
            {
                glock2.CurrentMountPoint = Holster;
            }

            base.CleanUp();
        }

        protected override void PuttingAway()
        {
            // From frame 4 on, while not anchored, both guns are kept on the holster.
            if (!AnchoredPoint && PutAwayAnimation.CurrentFrame >= 4)
            {
                if (Attachment.CurrentMountPoint != Holster)
                    Attachment.CurrentMountPoint = Holster;

                if (glock2.CurrentMountPoint != Holster)
                {
                    glock2.CurrentMountPoint = Holster;
                }
            }

            base.PuttingAway();
        }

        public override void GetOutClimb()
        {
            glock2.CurrentMountPoint = _lHand;
        }

        protected override void GettingOut()
        {
            base.GettingOut();
            

            if (!PutAwayAnimation.Active)
            {
                CurrentTick = CurrentAim.TotalTicks / 2f;
                // The main gun returns to the hand only once the draw animation has finished.
                Attachment.CurrentMountPoint = Hand;
                State = WeaponState.Ready;
            }
        }
    }
}
