/*
 * Sets up a five-round revolver with infinite ammo that uses the base Weapon's firing and
 * reloading. It adds a chamber animation after each shot and drops spent casings during the
 * reload. Reloading drops casings one at a time once the reload passes tick 55, paced by a fixed
 * step and a random wait, until AmmoMaxClip casings have fallen. EndReload resets that count for
 * the next reload. Drawing and holstering move the gun between the hand and holster mount points
 * at set frames of the put-away animation.
 */
namespace ProjectX.Weapons
{
    using Audio;
    using Graphics;
    using Gameplay.Soldier;
    using Graphics.Debris;
    using Discord;
    using Discord.Particles;
    using Discord.SkeletalAnimation;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    // ReSharper disable once InconsistentNaming
    public class WeaponDesertEagle : Weapon
    {
        private Vector2 _lastRayHitPoint;
        private readonly Animation _chamber;

        /// <summary>
        /// Pacing counter between casing drops; each Reloading call adds 0.16 to it rather than the
        /// frame time.
        /// </summary>
        private float time = 0f;

        private readonly Color _lazer = Color.Red * 0.66f;

        public WeaponDesertEagle(WeaponManager weaponmanager)
            : base(weaponmanager.SoldierData)
        {
            InfiniteAmmo = true;

            Recoil = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_recoil.an"));
            Recoil.AnimationPlayType1 = AnimationPlayType.LoopNoReset;
            StandingAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/destroyer_revolver_aim.an"));
            CrouchedAim = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_aim_crouched.an"));
            StandingReload = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/destroyer_revolver_reload.an"));
            CouchedReload = StandingReload;
            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_colt_getout.an"));

            Attachment = SoldierData.Skeleton.GetAttachment("deagle");

            Melee = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_rifle_melee.an"));
            _chamber = xml.OpenAnimation(Attachment.Skeleton1, Utility.GetXMLPath("Content/Animations/glock_chamber.an"));

            WeaponType = ProjectX.Weapons.WeaponType.RagingBull;
            SoundDryfire = "Revolver_Dryfire";
            SoundFire = "Revolver_Fire";
            SoundSlideOut = "Revolver_Open";
            SoundSlideIn = "";
            SoundChamber = "Revolver_Close";
            FireRate = 0.23f;
            AmmoMaxClip = 5;
            ZoomValue = 0.88f;
            Damage = 35;
            Accruacy = 0.05f;

            FinishLoading();
        }

        public override void Fire(bool wasFiring)
        {
            base.Fire(wasFiring);

            // The chamber animation runs only when the base Fire actually fired this call.
            if (IsFiring)
            {
                _chamber.Play();
            }
        }

        /// <summary>
        /// The fire cue plays on every call; the particle effect at the muzzle is spawned only when
        /// hit is false.
        /// </summary>
        public override void FireEffects(bool hit)
        {
            GlobalShare.AudioEngine.PlayCue(SoundFire, Soldier);

            if (!hit)
            {
                GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, Muzzle);
            }
        }

        public override void Sleep()
        {
            base.Sleep();
        }

        /// <summary>
        /// Casings dropped in the current reload, and the wait before the next one; EndReload
        /// clears dropcount, while waittime keeps its last random value into the next reload.
        /// </summary>
        int dropcount = 0;
        float waittime = .2f;
        protected override void Reloading()
        {
           

            // Worked example: with waittime 0.2, successive calls see time 0, 0.16 and 0.32, so
            // the first casing drops on the third call after tick 55. Later waits of 0.1 to 0.2
            // drop a casing every second or third call, and drops stop after AmmoMaxClip (5).
            if (CurrentReload.CurrentTick > 55)
            {
                if (dropcount < AmmoMaxClip)
                {
                    if (time > waittime)
                    {
                        waittime = Utility.RandomBetween(0.1f, 0.2f);
                        time = 0;
                        dropcount++;
                        Shell();
                    }
                    else
                    {
                        time += 0.16f;
                    }
                }
            }
            base.Reloading();
        }

        public override void EndReload()
        {
            dropcount = 0;
            time = 0;
            base.EndReload();
        }

        /// <summary>
        /// Spawns one gold casing at the ejection bone, moving at half the length of a unit vector
        /// pointing 1.2 to 1.6 radians.
        /// </summary>
        private void Shell()
        {
            var rotation = Soldier.RightHand.Rotation;

            if (Soldier.FacingDirection == Facing.Left)
            {
                rotation = -rotation;
            }

            Vector2 frdfwe = Utility.RadiansToVector2(Utility.RandomBetween(1.2f, 1.6f));
            DebrisManagment.SpawnDebris(Ejection.WorldPosition, frdfwe / 2, DebrisType.GoldShell);
        }

       

        public override void PutAway()
        {
            if (State != WeaponState.Ready)
                return;

            // The put-away animation plays forward here; GetOut plays the same animation in
            // reverse for the draw.
            PutAwayAnimation.PlayPriority();
            AnchoredPoint = false;
            State = WeaponState.PuttingAway;
        }

        public override void GetOut()
        {
            PutAwayAnimation.PlayPriorityReverse();
            State = WeaponState.GettingOut;
        }

        protected override void PuttingAway()
        {
            // From frame 4 of the put-away animation, the gun is anchored and kept on the holster.
            if (PutAwayAnimation.CurrentFrame >= 4)
            {
                AnchoredPoint = true;

                if (Attachment.CurrentMountPoint != Holster)
                    Attachment.CurrentMountPoint = Holster;
            }

            base.PuttingAway();
        }

        protected override void GettingOut()
        {
            base.GettingOut();
            // While the reversed animation is on frames 1 to 3, the gun moves to the hand mount.
            if (PutAwayAnimation.CurrentFrame > 0 && PutAwayAnimation.CurrentFrame <= 3)
            {
                if (Attachment.CurrentMountPoint != Hand)
                    Attachment.CurrentMountPoint = Hand;
            }
            if (!PutAwayAnimation.Active)
            {
                // When the draw completes, aiming resumes from the middle tick of the aim
                // animation and the weapon becomes Ready.
                CurrentTick = CurrentAim.TotalTicks / 2f;
                State = WeaponState.Ready;
            }
        }

       

        public override void DrawAdditive(SpriteBatch sb)
        {
            base.DrawAdditive(sb);
        }
    }
}
