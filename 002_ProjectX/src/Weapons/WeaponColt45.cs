/*
 * Sets up an infinite-ammo pistol that leaves firing, reloading and timing to the base Weapon. It
 * adds a slide animation after each shot and a spin animation while holstering. PutAway starts the
 * put-away animation and the spin together. PuttingAway moves the gun to the holster and stops the
 * spin once that animation reaches frame 4. GettingOut plays the animation in reverse and moves
 * the gun to the hand early in the draw.
 */
namespace ProjectX.Weapons
{
    using Audio;
    using Graphics;
    using Gameplay.Soldier;
    using Graphics.Debris;
    using Discord;
    using Discord.SkeletalAnimation;

    using Microsoft.Xna.Framework;

    // ReSharper disable once InconsistentNaming
    public class WeaponColt45 : Weapon
    {
        /// <summary>
        /// Spin animation played on the pistol's own skeleton; it runs from PutAway until frame 4
        /// of holstering, and Sleep and CleanUp also stop it.
        /// </summary>
        private readonly Animation _spin;

        

        public WeaponColt45(WeaponManager weaponmanager)
            : base(weaponmanager.SoldierData)
        {
            InfiniteAmmo = true;

            Recoil = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_recoil.an"));
            Recoil.AnimationPlayType1 = AnimationPlayType.LoopNoReset;
            StandingAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_aim.an"));
            CrouchedAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_aim_crouched.an"));
            StandingReload = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_reload.an"));
            CouchedReload = StandingReload;
            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_getout.an"));

            Attachment = SoldierData.Skeleton.GetAttachment("colt");

            _spin = xml.OpenAnimation(Attachment.Skeleton1, Utility.GetXMLPath("Content/Animations/colt_spin.an"));

            Melee = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_rifle_melee.an"));

            // Slide animation loaded onto the weapon's own skeleton; Fire replays it after each
            // shot that goes off.
            r = xml.OpenAnimation(Attachment.Skeleton1, Utility.GetXMLPath("Content/Animations/glock_chamber.an"));


            WeaponType = ProjectX.Weapons.WeaponType.Hk45;
            SoundDryfire = "HK45_Dryfire";
            SoundFire = "HK45_Fire";
            FireRate = 0.15f;
            AmmoMaxClip = 10;
            ZoomValue = 0.88f;
            Damage = 10;
            Accruacy = 0.05f;
            ClipFrameHide = 2;
            ClipFrameShow = 9;
            ClipFrameHand = 6;
            ClipFrameSlide = 11;
            FinishLoading();

        }

        public override void Sleep()
        {
            _spin.Stop();
            base.Sleep();
        }

        public override void PutAway()
        {
            if (State != WeaponState.Ready)
                return;

            _spin.Play();

            PutAwayAnimation.PlayPriority();
            AnchoredPoint = false;
            State = WeaponState.PuttingAway;
        }

        public override void Fire(bool wasFiring)
        {
            base.Fire(wasFiring);

            // IsFiring is read after the base call, so the slide animation plays only when the
            // base Fire actually fired this call.
            if (IsFiring)
            {
                r.Play();
            }
        }

        public override void GetOut()
        {
           
            PutAwayAnimation.PlayPriorityReverse();
            State = WeaponState.GettingOut;
        }

        public override void CleanUp()
        {
            _spin.Stop();
            base.CleanUp();
        }

        protected override void PuttingAway()
        {
            if (PutAwayAnimation.CurrentFrame >= 4)
            {
                // From frame 4 on, each tick anchors the weapon and keeps it on the holster mount
                // point.
                AnchoredPoint = true;
                if (Attachment.CurrentMountPoint != Holster)
                    Attachment.CurrentMountPoint = Holster;

                _spin.Stop();
            }
            base.PuttingAway();
        }

        protected override void GettingOut()
        {
            base.GettingOut();
            // During the reversed animation, the gun moves to the hand while the frame is between
            // 1 and 3 inclusive.
            if (PutAwayAnimation.CurrentFrame > 0 && PutAwayAnimation.CurrentFrame <= 3)
            {
                if (Attachment.CurrentMountPoint != Hand)
                    Attachment.CurrentMountPoint = Hand;
            }

            if (!PutAwayAnimation.Active)
            {
                State = WeaponState.Ready;
                // Once the animation ends, the weapon becomes Ready and starts from the midpoint
                // tick of the aim animation.
                CurrentTick = CurrentAim.TotalTicks / 2f;
            }
        }
    }
}
