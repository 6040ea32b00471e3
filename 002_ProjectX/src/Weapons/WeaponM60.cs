/*
 * Sets up the M60 light machine gun as a Rifle variant and drives its weapon-side animations and
 * reload sequence. The constructor loads soldier animations, weapon-skeleton animations and the
 * chain bone, then sets the stats. While the weapon is ready, the chain-shake animation follows
 * the fire input. A reload runs in three steps: Reload() only flags the request, the first
 * Reloading() call runs BeginReload(), and later calls step through clip, chain and sound events
 * by frame until EndReload(). Putting away and getting out move the model between the Holster and
 * Hand mount points.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Discord.SkeletalAnimation;
using Discord;

using ProjectX.Weapons;
using ProjectX.Gameplay;

namespace ProjectX.Weapons
{
    public class WeaponM60 : Rifle
    {
        #region Variable
        // Attachments
        readonly MountPoint _lHand;
        /// <summary>
        /// Bone on the weapon skeleton whose texture is hidden and shown along with the clip during
        /// a reload.
        /// </summary>
        Bone Chain;
        #endregion

        #region Animations
        /// <summary>
        /// Loaded against the weapon's own skeleton rather than the soldier's, so it moves the gun
        /// model.
        /// </summary>
        readonly Animation ChainShake;
        readonly Animation M60Reload;
        #endregion

        #region SFX
        private string chainSound = "LMG_Chain";
        #endregion

        #region Initialize
        /// <summary>
        /// Animations are loaded against SoldierData.Skeleton, except ChainShake and M60Reload,
        /// which need Attachment to be fetched first because they are loaded against
        /// Attachment.Skeleton1.
        /// </summary>
        public WeaponM60(WeaponManager weaponmanager) : base(weaponmanager.SoldierData)
        {
            // Animation
            Recoil = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_shotgun_recoil.an"));
            Recoil.AnimationPlayType1 = AnimationPlayType.Stop;

            StandingAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_shotgun_aim.an"));
            CrouchedAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_shotgun_aim_crouched.an"));

            StandingReload = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/destroyer_m60_reload.an"));
            // Crouched reloading reuses the standing animation, so stance has no effect on the
            // reload.
            CouchedReload = StandingReload;

            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_colt_getout.an")); // WE DON'T USE THIS
            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_ak_getout.an"));
            _putAwayClimb = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_ak_getoutclimb.an"));

            Melee = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath(@"Content/Animations/light2_rifle_melee2.an"));

            // static var
            Attachment = SoldierData.Skeleton.GetAttachment("shotgun");
            ChainShake = xml.OpenAnimation(Attachment.Skeleton1, Utility.GetXMLPath(@"Content/Animations/m60_chainshake.an"));
            M60Reload = xml.OpenAnimation(Attachment.Skeleton1, Utility.GetXMLPath(@"Content/Animations/m60_reload.an"));

            // Mount Points
            _lHand = Attachment.GetMountPoint("LHand");

            // Looked up on the attachment skeleton's root, so the lookup depends on the Attachment
            // fetched above.
            Chain = Attachment.Skeleton1.RootBone.GetChild(BoneType.Bone4);
            // Stats
            WeaponType = WeaponType.SAW;
            SoundDryfire = "LMG_Dryfire";
            SoundFire = "LMG_Fire";

            IsAuto = true;
            FireRate = 0.09f;
            AmmoMaxClip = 100;
            ZoomValue = 0.72f;
            AmmoMax = 300;
            Damage = 10f;
            Accruacy = 0.1f;
            // Reloading() plays the chamber sound once RealFrame passes this value.
            ClipFrameSlide = 20;

            // Runs after every animation and stat above has been assigned.
            FinishLoading();
        }
        #endregion

        #region StateActions
        public override void UpdateReadyState(float elapsedTime)
        {
            // The chain shakes only while the trigger is held and the clip is not empty; once Ammo
            // reaches 0 it stops even if firing continues.
            if (Ammo > 0 && SoldierData.Soldier.Input.IsFiring)
            {
                ChainShake.Play(false);
            }
            else
            {
                if (ChainShake.Active) ChainShake.Stop();
            }

            base.UpdateReadyState(elapsedTime);
        }

        /// <summary>
        /// Stops the chain shake so it does not keep running after the weapon is switched away,
        /// since WeaponManager calls CleanUp when holstering the primary.
        /// </summary>
        public override void CleanUp()
        {
            if (ChainShake.Active) ChainShake.Stop();
            base.CleanUp();
        }

        public override void Reload()
        {
            // A reload can start only from Ready. Without infinite ammo it also needs spare ammo
            // and a clip that is not full, so Ammo 100 of AmmoMaxClip 100 does nothing.
            if (State != WeaponState.Ready) return;

            if (!InfiniteAmmo && (AmmoTotal <= 0 || Ammo == AmmoMaxClip)) return;
            // Only flags the request; the next Reloading() call sees the flag and runs
            // BeginReload().
            AimToReloadPosition = true;
            State = WeaponState.Reloading;
        }

        /// <summary>
        /// Drops the old clip as debris with a Vector2 whose first component is random in [-0.2,
        /// 0.6] and second is 0.1. It then resets the clip flags, starts the soldier and weapon
        /// reload animations together, and clears AimToReloadPosition so it runs only once per
        /// reload.
        /// </summary>
        public override void BeginReload()
        {
            if (Clip != null)
                Graphics.Debris.DebrisManagment.SpawnDebris(Clip.WorldPosition, new Vector2(Utility.RandomBetween(-0.2f, 0.6f), 0.1f), Clip, 5f, 20f);

            ClipinHand = false;
            ClipPlayFinished = false;
            CurrentReload.Play(true);
            M60Reload.Play(true);
            AimToReloadPosition = false;

            if (Soldier.IsLocal)
            {
                // The HUD pie shows reload progress as CurrentTick divided by TotalTicks; only the
                // local soldier's HUD is touched.
                GlobalShare.HUD.Pie.Angle = CurrentReload.CurrentTick / CurrentReload.TotalTicks;
                GlobalShare.HUD.Pie.Visible = true;
            }
        }

        protected override void Reloading()
        {
            if (AimToReloadPosition)
            {
                BeginReload();
            }
            if (Soldier.IsLocal)
            {
                GlobalShare.HUD.Pie.Angle = CurrentReload.CurrentTick / CurrentReload.TotalTicks;
            }

            // Keeps the aim animation playing from its midpoint so the pose holds during the
            // reload.
            if (!CurrentAim.Active) CurrentAim.Play(CurrentAim.TotalTicks / 2, true);

            if (Clip != null && !ClipPlayFinished)
            {
                if (CurrentReload.CurrentTick > 0)
                {
                    // The hide frame takes precedence while the clip is visible: clip and chain
                    // vanish together with the slide-out sound.
                    if (Clip.HasTexture && CurrentReload.RealFrame == ClipFrameHide)
                    {
                        GlobalShare.AudioEngine.PlayCue(SoundSlideOut, Soldier);
                        Clip.HasTexture = false;

                        Chain.HasTexture = false;
                    }
                    else
                    {
                        if (!ClipinHand && CurrentReload.RealFrame == ClipFrameHand)
                        {
                            ClipinHand = true;
                        }


                        // On the show frame both textures return, and ClipPlayFinished stops any
                        // further clip events for this reload.
                        if (CurrentReload.RealFrame == ClipFrameShow)
                        {
                            GlobalShare.AudioEngine.PlayCue(SoundSlideIn, Soldier);
                            GlobalShare.AudioEngine.PlayCue(chainSound, Soldier);
                            ClipinHand = false;
                            ClipPlayFinished = true;
                            Clip.HasTexture = true;
                            Chain.HasTexture = true;
                        }
                    }
                }
            }

            // _PlayedSlideSound makes the chamber cue fire once, on the first frame past
            // ClipFrameSlide.
            if (!_PlayedSlideSound &&
                CurrentReload.RealFrame > ClipFrameSlide)
            {
                GlobalShare.AudioEngine.PlayCue(SoundChamber, Soldier);
                _PlayedSlideSound = true;
            }
            else
            {
                if (HasSlide)
                    r.Play(r.TotalTicks / 2, false);
            }

            // The reload ends when the soldier's reload animation stops, not the weapon's
            // M60Reload.
            if (!CurrentReload.Active)
            {
                EndReload();
            }
        }
        #endregion Weapon States

        #region Put Away / Get Out

        public override void PutAway()
        {
            // Putting away is only allowed from Ready, so a reload or other state cannot be
            // interrupted by it.
            if (State != WeaponState.Ready) return;

            AnchoredPoint = false;
            State = WeaponState.PuttingAway;
        }

        public override void GetOut()
        {
            State = WeaponState.GettingOut;
            // Getting out plays the put-away animation in reverse rather than a separate
            // animation.
            PutAwayAnimation.PlayPriorityReverse();
        }

        protected override void PuttingAway()
        {
            // The model is moved to the holster as soon as the put-away state runs.
            if (Attachment.CurrentMountPoint != Holster)
                Attachment.CurrentMountPoint = Holster;

            base.PuttingAway();
        }

        protected override void GettingOut()
        {
            base.GettingOut();

            // The gun moves back to the hand on frame 4 of the reversed animation.
            if (PutAwayAnimation.CurrentFrame == 4)
            {
                if (Attachment.CurrentMountPoint != Hand)
                    Attachment.CurrentMountPoint = Hand;
            }

            if (!PutAwayAnimation.Active)
            {
                // When the animation finishes, CurrentTick is set to half of CurrentAim's ticks
                // before the weapon returns to Ready.
                CurrentTick = CurrentAim.TotalTicks / 2;
                State = WeaponState.Ready;
            }
        }
        #endregion Put Away / Get Out
    }
}
