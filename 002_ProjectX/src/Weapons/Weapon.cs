/*
 * Runs a soldier's gun each frame. Update dispatches on State to reloading, holstering, drawing,
 * melee or ready/grenade handling, and adds to FireTime, which gates Fire. Fire casts a ray from
 * shoulder to muzzle, spends a round or asks for a reload, adds a stance-dependent spread drawn
 * from the soldier's seeded random source, and launches a pooled projectile that dies at once if
 * the short ray already hit a body. Reload only arms the Reloading state; Reloading then calls
 * BeginReload, steps clip visibility and sounds by animation frame, and ends in EndReload, which
 * moves rounds from AmmoTotal into Ammo. FinishLoading dereferences Attachment and the aim, reload
 * and put-away animations, so these must be assigned before it is called. Muzzle-flash sprites,
 * random sizes and flash textures are static, loaded by the first constructed weapon and shared by
 * all.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Discord;
using Discord.Particles;
using Discord.Collisions;
using Discord.SkeletalAnimation;
using Discord.Graphics;
using ProjectX.Graphics;
using ProjectX.Graphics.Debris;
using ProjectX.Gameplay.Soldier;
using ProjectX.Audio;

namespace ProjectX.Weapons
{

    public class Weapon
    {
        /// <summary>
        /// Filled once by the first constructor, which uses Count == 0 as its load guard;
        /// DrawAdditive cycles through the entries, one per drawn shot.
        /// </summary>
        private static readonly List<Sprite> MuzzleFlashTexture = new List<Sprite>();
        /// <summary>
        /// Fifteen scale factors between .5 and 1.5, drawn once in the constructor and cycled by
        /// _randSize so muzzle flashes vary in size without a random call per shot.
        /// </summary>
        private static List<float> RandomsSizes = new List<float>();   
        private static Sprite redDot;
        /// <summary>
        /// Laser line colour; multiplying a Color by .66 scales all four channels, alpha included.
        /// </summary>
        private static Color _lazer = Color.Red * .66f;


        #region Protected Fields

        /// <summary>
        /// Half-width in radians of the random aim spread in Fire. Crouching lowers it by .04 and
        /// walking raises it by .02, so the default .04 becomes 0 crouched (no spread) and .06
        /// walking.
        /// </summary>
        protected float Accruacy = .04f;

        /// <summary>
        /// Set in UpdateReadyState to the aim vector's angle plus pi/2, after X is mirrored for
        /// left facing. Dividing by pi and scaling by an aim animation's TotalTicks picks its
        /// frame, so pi/2 picks the middle frame.
        /// </summary>
        protected float AimAngle;
        /// <summary>
        /// True while the next Reloading call must still start the reload animation; Reload sets it
        /// and BeginReload clears it.
        /// </summary>
        protected bool AimToReloadPosition = true;
        /// <summary>
        /// Direction of the last shot after spread and facing mirror; multiplied by ProjectileSpeed
        /// it becomes the projectile velocity.
        /// </summary>
        protected Vector2 AimingVector = Vector2.Zero; 

        public int AmmoMax;

        protected bool AnchoredPoint = false;

        protected Discord.SkeletalAnimation.Animation CouchedReload;
        protected Vector2 CrossHireOrigin;

        /// <summary>
        /// CurrentAim points at StandingAim or CrouchedAim and CurrentReload at StandingReload or
        /// CouchedReload; SetStandAim and SetCrouchAim switch them.
        /// </summary>
        protected Animation CrouchedAim; public Animation CurrentAim;
        protected Animation CurrentReload;


        /// <summary>
        /// When set, reloads ignore AmmoTotal, and EndReload fills the clip without drawing on the
        /// reserve.
        /// </summary>
        public bool InfiniteAmmo;        


        public WeaponType WeaponType;

        public Bone Ejection;

        /// <summary>
        /// True from ClipFrameHand until ClipFrameShow of the reload animation; while it holds
        /// during Reloading, Draw renders the clip sprite at the soldier's left hand.
        /// </summary>
        protected bool ClipinHand;
        protected bool _PlayedSlideSound = false;

        /// <summary>
        /// Reload frame numbers compared with CurrentReload.RealFrame in Reloading: at
        /// ClipFrameHide the clip bone's texture is hidden, at ClipFrameHand the clip appears in
        /// hand, at ClipFrameShow it is restored, and once past ClipFrameSlide the chamber cue
        /// plays once.
        /// </summary>
        protected int ClipFrameHide = 3;
        protected int ClipFrameShow = 12;
        protected int ClipFrameHand = 7;
        protected int ClipFrameSlide = 18;

        /// <summary>
        /// Fire shoots only once FireTime, accumulated in Update, has reached this value, then
        /// resets FireTime to zero.
        /// </summary>
        protected float FireRate;// rate of fire in seconds
        protected float FireTime;
        public Vector2 HandLocation;
        public MountPoint Hand;
        public MountPoint Holster;
        public bool IsAuto;
        /// <summary>
        /// Set by Fire and cleared by DrawAdditive after it draws one muzzle flash, so each shot
        /// shows one flash; Update also clears it while the soldier is invisible.
        /// </summary>
        public bool IsFiring;


        protected Discord.SkeletalAnimation.Animation Melee;

        protected bool HasSlide = false;

        public Bone Muzzle;
        public Bone GUIElement;
        public Bone Clip;

        protected Animation Recoil;

        protected Soldier Soldier;
        protected SoldierClassData SoldierData;

        protected string SoundDryfire;
        protected string SoundFire;
        protected string SoundSlideIn;
        protected string SoundSlideOut;
        protected string SoundChamber;
        public float Damage = 10f;
        public float ProjectileSpeed = 50f;
        public float Range = 1280f;
        /// <summary>
        /// Passed to the projectile only when above 1, and also scales the in-hand clip sprite in
        /// Draw.
        /// </summary>
        protected float ProjectileSize = 1f;//scale

        protected Animation StandingAim;
        protected Animation StandingReload;

        bool _hasIdle;
        protected bool HasLazer = false;
        protected bool LazerHit = false;

        /// <summary>
        /// Seconds counted in UpdateReadyState; once past 2 the idle animation loops.
        /// </summary>
        protected float ElapsedforIdle;

        private int _randSizeIndex = 0;

        private Animation _IdleAnimation;
        protected Animation IdleAnimation
        {
            get { return _IdleAnimation; }
            set { _IdleAnimation = value; _hasIdle = true;}
        }
        /// <summary>
        /// Each read advances the index before reading, so the first read returns entry 1, and it
        /// wraps to 0 at Count; with 15 entries the sizes repeat every 15 reads.
        /// </summary>
        protected float _randSize
        {
            get
            {
                _randSizeIndex++;
                if (_randSizeIndex >= RandomsSizes.Count)
                    _randSizeIndex = 0;
                return RandomsSizes[_randSizeIndex];
            }
        }


        #endregion

        /// <summary>
        /// When non-null at FinishLoading, HasSlide is set and Reload and Reloading play this from
        /// its midpoint.
        /// </summary>
        protected Discord.SkeletalAnimation.Animation r;

        #region Properties   


        private Texture2D _crossHireTexture;
      



        public Discord.SkeletalAnimation.Attachment Attachment { get; protected set; }
        public Vector2 Position { get { return Attachment.Position; } }


        /// <summary>
        /// Read by FinishLoading to derive Range, so it must be set before that call.
        /// </summary>
        public float ZoomValue { get; protected set; }

        public int HudWeaponSelection { get; protected set; }
        public int AmmoMaxClip { get; protected set; }

        public float AimTotalTicks { get { return CurrentAim.TotalTicks; } }
        

        #endregion
        #region Virtual Methods


        public virtual void Initialize()
        { }

        /// <summary>
        /// Stops the put-away animation only if a holster or draw is in progress, forces Ready and
        /// then holsters via CleanUp.
        /// </summary>
        public virtual void PutAwayClimb()
        {
            if (State == WeaponState.PuttingAway || State == WeaponState.GettingOut)
                PutAwayAnimation.Stop();
            State = WeaponState.Ready;
            CleanUp();
        }

        /// <summary>
        /// Moves the weapon to the hand mount at once, without animation or state change.
        /// </summary>
        public virtual void GetOutClimb()
        {
            Attachment.CurrentMountPoint = Hand;
        }

        /// <summary>
        /// Returns the weapon to the holster, stops reload and recoil animations and hides the
        /// shared HUD reload pie; State is left as it is.
        /// </summary>
        public virtual void CleanUp()
        {
            if (Attachment.CurrentMountPoint != Holster)
                Attachment.CurrentMountPoint = Holster;
            CouchedReload.Stop();
            StandingReload.Stop();
            Recoil.Stop();

            GlobalShare.HUD.Pie.Visible = false;
        }

        /// <summary>
        /// wasFiring is true when the trigger was already held last frame, so a semi-automatic
        /// weapon returns here and fires once per press.
        /// </summary>
        public virtual void Fire(bool wasFiring)
        {
            if (!IsAuto & wasFiring) return;

            if (FireTime >= FireRate)
            {

                Vector2 position = Vector2.Zero;
                // The shoulder-to-muzzle ray runs before the ammo check; position is written only
                // when it hits.
                Body hitBody = CheckShoot(ref position);



                

                // Reset even on a dry fire, so dry-fire clicks and reload attempts are also paced
                // by FireRate.
                FireTime = 0f;
                if (Ammo <= 0)//Out of ammo
                {
                    // Reload itself checks State and ammo, so this only starts a reload from
                    // Ready.
                    if (AmmoTotal > 0 || InfiniteAmmo)
                        Reload();

                    if (!wasFiring)
                    {
                        GlobalShare.AudioEngine.PlayCue(SoundDryfire, Soldier);
                    }

                }
                else
                {
                    Ammo--;
                    // Recoil is not restarted while still playing, so held automatic fire does not
                    // restart it every shot.
                    if (!Recoil.Active)
                        Recoil.Play(false);


                    //Effects
                    if (Soldier.IsLocal)
                    {

                        Soldier.ShakeCamera(new Vector2(-20, -10), new Vector2(20, 10), new Vector2(10, 10), .5f);
                        GlobalShare.HUD.UpdateAmmoClip();                        

                    }


                    // For remote human soldiers, the random source is reseeded with the received
                    // Fire_Seed, then the seed is zeroed so each received seed is applied once;
                    // the spread below is drawn from this source.
                    if (!Soldier.IsLocal && !Soldier.IsBot)
                    {
                        if (Soldier.Input.Fire_Seed != 0)
                        {
                            Soldier.RandomValues.Reinitialise(Soldier.Input.Fire_Seed);
                            Soldier.Input.Fire_Seed = 0;
                        }
                    }

                    // Example: Accruacy .04 while walking gives Acc .06 and a spread drawn from
                    // -.06 to .06; crouching gives 0. Stance offsets are applied only when
                    // Accruacy is above zero.
                    float accuracyRandom = 1f;
                    if (Accruacy > 0f)
                    {
                        float Acc = Accruacy;

                        switch (Soldier.StateMachine.CurrentState.State)
                        {
                            case Soldier_State.Crouching:
                                {
                                    Acc -= .04f;
                                    break;
                                }
                            case Soldier_State.Walking:
                                {
                                    Acc += .02f;
                                    break;
                                }
                        }
                        if (Acc < 0.0f)
                            Acc = 0;

                        accuracyRandom = Utility.RandomBetween(Soldier.RandomValues, -Acc, Acc);
                    }
                    else
                    {
                        accuracyRandom = Utility.RandomBetween(Soldier.RandomValues, -Accruacy, Accruacy);
                    }

                    // The spread is added to the right-hand bone rotation, and X is mirrored for
                    // left facing, as in the other facing-dependent code in this class.
                    AimingVector = Utility.RadiansToVector2(Soldier.RightHand.Rotation + accuracyRandom);
                    if (Soldier.FacingDirection == Facing.Left)
                    {
                        AimingVector.X = -AimingVector.X;
                    }


                    Vector2 projPosition = Muzzle.WorldPosition;

                    // The projectile comes from the shared pool; the size overload is used only
                    // when ProjectileSize exceeds 1.
                    Projectile projectile = GlobalShare.ProjectileManager.GetProjectile();
                    if (ProjectileSize > 1)
                        projectile.Initialize(Soldier, projPosition, AimingVector * ProjectileSpeed, Range, WeaponType, ProjectileSize);
                    else
                    {
                        projectile.Initialize(Soldier, projPosition, AimingVector * ProjectileSpeed, Range, WeaponType);
                    }


                    // SAW shots set the soldier's FireMovePenalty to .2 on every shot.
                    if (WeaponType == ProjectX.Weapons.WeaponType.SAW)
                        Soldier.FireMovePenalty = .2f;


                    // hit means the shoulder-to-muzzle ray struck something, which suppresses the
                    // shell and muzzle particles in FireEffects.
                    FireEffects((hitBody != null));

                    IsFiring = true;
                    // When the gun barrel is already inside a body, the projectile is ended at the
                    // hit point on that body instead of flying.
                    if(hitBody!=null)
                        projectile.ImmediateKill(position, hitBody);
                    
                    
                }
            }
        }
        /// <summary>
        /// Shell debris and the muzzle-flash particle appear only for a visible soldier on a shot
        /// that did not hit at the barrel; the fire cue always plays. The ejection angle is the
        /// hand rotation (negated when facing left) minus a random 1.2 to 1.6 radians.
        /// </summary>
        public virtual void FireEffects(bool hit)
        {
            if (Soldier.Visible && !hit)
            {
                float ejectRot = Soldier.RightHand.Rotation;
                if (Soldier.FacingDirection == Facing.Left)
                {
                    ejectRot = -ejectRot;
                }

                Vector2 ejectDir = Utility.RadiansToVector2(-Utility.RandomBetween(1.2f, 1.6f) + ejectRot);
                DebrisManagment.SpawnDebris(Ejection.WorldPosition, ejectDir, DebrisType.GoldShell);

                GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.MuzzleFlash,Muzzle);
            }
            GlobalShare.AudioEngine.PlayCue(SoundFire, Soldier);
        }

        /// <summary>
        /// Casts from the right shoulder to the muzzle, skipping the soldier's own upper-body
        /// hitbox. time is the fraction along the segment, so time .25 puts position a quarter of
        /// the way from shoulder to muzzle. On a miss it returns null and leaves position
        /// unchanged.
        /// </summary>
        public Body CheckShoot(ref Vector2 position)
        {
            Segment seg;
            seg.P1 = Soldier.RShoulder.WorldPosition;
            seg.P2 = Muzzle.WorldPosition;

            float time = 0f;
            Vector2 normal;

            Polygon poly = GlobalShare.CollisionEngine.RaycastOne(seg, out time, out normal, Soldier.UpperBodyHitbox,                 CollisionCatagory.Bullet);

            if (poly == null)
                return null;

            position = (1f - time) * seg.P1 + time * seg.P2;
            return poly.GetBody;

        }


      



        /// <summary>
        /// Starts a reload only from Ready, with rounds available (or InfiniteAmmo) and the clip
        /// not already full. The reload animation itself starts on the next Reloading call through
        /// AimToReloadPosition.
        /// </summary>
        public virtual void Reload()
        {
            if (State != WeaponState.Ready)
                return;

            if (!(AmmoTotal > 0 || InfiniteAmmo) || Ammo == AmmoMaxClip)
                return;


            State = WeaponState.Reloading;
            float mid = CurrentAim.TotalTicks * .5f;
            // The aim is sent to its middle frame unless already within one tick of it; with 30
            // ticks, mid is 15 and a CurrentTick of 14.5 is left alone.
            if (!Utility.CheckRange(CurrentAim.CurrentTick, mid - 1f, mid + 1f))
                CurrentAim.Play(mid, 2f, true);

            _PlayedSlideSound = false;
            AimToReloadPosition = true;

            if (HasSlide)
                r.Play(r.TotalTicks / 2, false);
        }


        /// <summary>
        /// Converts AimAngle into a frame of the new aim set so a stance change keeps the same
        /// angle. The reload animation is not swapped during a reload, so a running reload finishes
        /// on its original animation.
        /// </summary>
        public void SetCrouchAim()
        {
            CurrentAim = CrouchedAim;
            CurrentTick = AimAngle / MathHelper.Pi * CurrentAim.TotalTicks;
            CurrentAim.SetTick(CurrentTick);

            if (State != WeaponState.Reloading)
            {
                CurrentReload = CouchedReload;
            }

        }
        public void SetStandAim()
        {
            CurrentAim = StandingAim;
            CurrentTick = AimAngle / MathHelper.Pi * CurrentAim.TotalTicks;
            CurrentAim.SetTick(CurrentTick);

            if (State != WeaponState.Reloading)
            {
                CurrentReload = StandingReload;
            }

        }

        /// <summary>
        /// Polled each frame while holstering; once the put-away animation ends, both aim sets are
        /// centred and State becomes PutAway.
        /// </summary>
        protected virtual void PuttingAway()
        {

            if (!PutAwayAnimation.Active)
            {
                StandingAim.SetTick(StandingAim.TotalTicks * .5f);
                CrouchedAim.SetTick(CrouchedAim.TotalTicks * .5f);

                State = WeaponState.PutAway;
            }

        }

        /// <summary>
        /// Polled each frame while drawing the weapon; it only selects the aim set for the current
        /// stance and leaves State unchanged.
        /// </summary>
        protected virtual void GettingOut()
        {
            if (Soldier.StateMachine.CurrentState is ProjectX.Gameplay.Soldier.States.PState_Crouching)
            {
                SetCrouchAim();

            }
            else
            {
                SetStandAim();

            }
        }




        public virtual void PutAway()
        { }

        public virtual void GetOut()
        { }



        /// <summary>
        /// Stops only the current reload animation.
        /// </summary>
        public virtual void Sleep()
        {
            CurrentReload.Stop();
        }

        public virtual void WakeUp()
        {
            
        }

        public virtual void UpdateSleep()
        { }


        /// <summary>
        /// Drops the old clip as debris at the clip bone with a random horizontal drift of -.2 to
        /// .6. It then clears the clip flags, starts the reload animation and clears
        /// AimToReloadPosition so this runs once per reload; the local player's HUD pie is shown at
        /// zero.
        /// </summary>
        public virtual void BeginReload()
        {
            if (Clip != null)
                DebrisManagment.SpawnDebris(Clip.WorldPosition, new Vector2(Utility.RandomBetween(-.2f , .6f), .1f),Clip,5,20f);

            ClipinHand = false;
            ClipPlayFinished = false;
            CurrentReload.Play(true);
            AimToReloadPosition = false;

            if (Soldier.IsLocal)
            {
                GlobalShare.HUD.Pie.Visible = true;
                GlobalShare.HUD.Pie.Angle = 0;
            }
        }

        /// <summary>
        /// Remaining rounds go back into the reserve before a full clip is taken out. Example: clip
        /// size 12, Ammo 3, AmmoTotal 20 gives a pool of 23, Ammo 12, AmmoTotal 11. With AmmoTotal
        /// 5 the pool of 8 fits, giving Ammo 8 and AmmoTotal 0.
        /// </summary>
        public virtual void EndReload()
        {

            ReloadEndTextureShow();

            if (InfiniteAmmo)
            {
                Ammo = AmmoMaxClip;
            }
            else
            {
                AmmoTotal += Ammo;
                Ammo = 0;

                if (AmmoTotal <= AmmoMaxClip)
                {
                    Ammo = AmmoTotal;
                    AmmoTotal = 0;
                }
                else
                {
                    AmmoTotal -= AmmoMaxClip;
                    Ammo = AmmoMaxClip;
                }
            }
            // The aim is recentred and State returns to Ready; the local HUD then refreshes both
            // ammo counts.
            CurrentTick = CurrentAim.TotalTicks * .5f;
            CurrentAim.Play(CurrentAim.TotalTicks * .5f, false);
            State = WeaponState.Ready;

            if (Soldier.IsLocal)
            {
                GlobalShare.HUD.UpdateAmmoClip();
                GlobalShare.HUD.UpdateAmmoCache();
            }
        }
        /// <summary>
        /// Shared by EndReload and by the early reload cancel in Update: it hides the local pie,
        /// stops the reload animation and restores the clip bone's texture with no clip in hand.
        /// </summary>
        protected virtual void ReloadEndTextureShow()
        {
            if (Soldier.IsLocal)
            {
                GlobalShare.HUD.Pie.Angle = 0;
                GlobalShare.HUD.Pie.Visible = false;
            }

            if (CurrentReload.Active)
            {
                CurrentReload.Stop();
            }
            ClipinHand = false;
            ClipPlayFinished = true;
            Clip.HasTexture = true;
        }


        /// <summary>
        /// Called every frame in Reloading: the first call starts the reload animation, and the
        /// local HUD pie shows progress as CurrentTick over TotalTicks, 0 to 1.
        /// </summary>
        protected virtual void Reloading()
        {
            if (AimToReloadPosition)
            {
                BeginReload();
            }

            if (Soldier.IsLocal)
            {
                GlobalShare.HUD.Pie.Angle = CurrentReload.CurrentTick / CurrentReload.TotalTicks;
            }

            // Keeps the aim animation playing at its midpoint during the reload.
            if (!CurrentAim.Active)
                CurrentAim.Play(CurrentAim.TotalTicks * .5f, true);

            

            // The hide check takes priority: on the ClipFrameHide frame, with the texture still
            // shown, the slide-out cue plays and nothing else in this block runs.
            if (Clip != null && !ClipPlayFinished && CurrentReload.CurrentTick > 0)
            {

                if (Clip.HasTexture && CurrentReload.RealFrame == ClipFrameHide)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundSlideOut, Soldier);
                    Clip.HasTexture = false;
                }
                else
                {
                    if (!ClipinHand && CurrentReload.RealFrame == ClipFrameHand)
                    {
                        ClipinHand = true;
                    }
                    if (CurrentReload.RealFrame == ClipFrameShow)
                    {
                        GlobalShare.AudioEngine.PlayCue(SoundSlideIn, Soldier);
                        ClipinHand = false;
                        ClipPlayFinished = true;
                        Clip.HasTexture = true;
                    }
                }

            }

            // The chamber cue plays once, on the first frame past ClipFrameSlide. On every other
            // frame, including all later ones, a weapon with HasSlide replays r from its midpoint.
            if (!_PlayedSlideSound && CurrentReload.RealFrame > ClipFrameSlide)//18
            {
                GlobalShare.AudioEngine.PlayCue(SoundChamber, Soldier);
                _PlayedSlideSound = true;
            }
            else
            {
                if (HasSlide)
                    r.Play(r.TotalTicks / 2, false);
            }

            

           


            // The reload ends when the reload animation stops; only then are rounds moved by
            // EndReload.
            if (!CurrentReload.Active)
            {
                EndReload();
            }
        }


        private bool _grenadeThrowWait = false;
        /// <summary>
        /// Runs in both Ready and ThrowingItem. The aim and grenade logic below runs only while
        /// CurrentAim is not actively playing, so a centring play started by Reload or EndReload
        /// finishes first.
        /// </summary>
        public virtual void UpdateReadyState(float elapsedTime)
        {
            if (Soldier.IsLocal && HasLazer)
                UpdateLazerRay();

            if (_hasIdle && !Soldier.IsSniping)
            {
                // The idle animation loops only after more than two seconds have accumulated;
                // sniping stops it.
                if (ElapsedforIdle > 2f)
                {
                   
                    if (!_IdleAnimation.Active)
                        _IdleAnimation.Play(true);
                }
                else
                {
                    ElapsedforIdle += elapsedTime;
                }
            }
            
            else
            {
                if (_IdleAnimation != null && _IdleAnimation.Active)
                    _IdleAnimation.Stop();
            }
            if (CurrentAim != null && !CurrentAim.Active)
            {
                Vector2 AimVector = Soldier.AimVector;
                if (Soldier.FacingDirection == Facing.Left)
                    AimVector.X = -AimVector.X;
                AimAngle = Utility.Vector2ToRadians(AimVector) + MathHelper.PiOver2;



                // ThrowingItem: if no grenade is live and no throw is playing, one is taken from
                // the pool, cooked at the left hand and the get-out animation starts. State goes
                // back to Ready in the same frame, and _liveGrenade carries the throw from then
                // on.
                if (State == WeaponState.ThrowingItem)
                {

                    if (!_liveGrenade && !GrenadeThrow.Active)
                    {
                        _grenade = GlobalShare.ProjectileManager.GetGrenade();

                        if (_grenade != null)
                        {
                            _grenade.Owner = Soldier;
                            _liveGrenade = true;
                            _grenadeThrowWait = true;
                            _grenade.Cook(Soldier.LeftHand.WorldPosition, AimVector);

                            GrenadeGetOut.Play(true);
                        }

                    }

                    // SmoothStep with amount .1 moves about 2.8% of the way, so a tick of 10
                    // heading for 20 becomes 10.28.
                    CurrentTick = MathHelper.SmoothStep(CurrentTick, AimAngle / MathHelper.Pi *
                        GrenadeAim.TotalTicks, .1f);
                    GrenadeAim.Play(CurrentTick, false);
                    State = WeaponState.Ready;

                }
                else if (_liveGrenade)
                {


                    // A live grenade aims the grenade animation directly. The second mirror below
                    // undoes the earlier left-facing mirror, giving the grenade the soldier's own
                    // aim vector.
                    CurrentTick = AimAngle / MathHelper.Pi * GrenadeAim.TotalTicks;
                    GrenadeAim.Play(CurrentTick, false);
                    if (Soldier.FacingDirection == Facing.Left)
                        AimVector.X = -AimVector.X;


                    _grenade.UpdateCook(Soldier.LeftHand.WorldPosition, AimVector, (int)CurrentTick);
                    // On release, the first frame starts the throw animation; the grenade is
                    // launched on a later frame once that animation has finished. While the button
                    // is held, the get-out animation stays on its last tick.
                    if (!Soldier.Input.IsThrowingItem)
                    {

                        GrenadeGetOut.Stop();
                        if (_grenadeThrowWait)
                        {
                            GrenadeThrow.Play(true);
                            _grenadeThrowWait = false;
                        }
                        else if (!GrenadeThrow.Active)
                        {
                            _grenade.Launch(AimVector);
                            State = WeaponState.Ready;
                            _liveGrenade = false;
                        }
                    }
                    else
                    {
                        GrenadeGetOut.Play(GrenadeGetOut.TotalTicks, true);
                    }
                }
                else
                {

                    // Starting a throw needs the button and at least one grenade, and is refused
                    // while a WeaponSniper is in either rechambering phase; it spends the grenade
                    // and plays the pin cue.
                    if (Soldier.Input.IsThrowingItem && Soldier.WeaponManager.Grenades > 0)
                    {
                        bool okg = false;

                        if (WeaponType == ProjectX.Weapons.WeaponType.Sniper)
                        {
                            WeaponSniper wsniper = this as WeaponSniper;
                            if (wsniper != null)
                                if (wsniper._recoke)
                                    okg = true;
                            if (wsniper.recokeSecondPhase)
                                okg = true;
                        }
                        if (!okg)
                        {
                            State = WeaponState.ThrowingItem;
                            Soldier.WeaponManager.Grenades--;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Grenade_PullPin, Soldier);
                            if (Soldier.IsLocal)
                                GlobalShare.HUD.UpdateGrenades();

                        }
                    }




                    // Rolling pins the aim to the middle frame.
                    if (Soldier.StateMachine.CurrentState.State == Soldier_State.Rolling)
                    {
                        
                            CurrentTick = CurrentAim.TotalTicks * 0.5f;
                        
                    }
                    else
                    {
                        bool instproc = false;
                        // A facing change snaps the aim frame straight to the target instead of
                        // easing; sniping eases with .2 less than normal aiming. SmoothStep with
                        // .2 covers about 10.4%, so 10 toward 20 gives 11.04.
                        if(Soldier.FacingDirection != LastFacing)
                        {
                            instproc = true;
                            LastFacing = Soldier.FacingDirection;
                        }
                        if(instproc)
                            CurrentTick = AimAngle / MathHelper.Pi * CurrentAim.TotalTicks;
                        else
                        {
                            if (Soldier.IsSniping)
                            {

                                CurrentTick = MathHelper.SmoothStep(CurrentTick, AimAngle / MathHelper.Pi * CurrentAim.TotalTicks, .1f);

                            }
                            else
                            {
                                CurrentTick = MathHelper.SmoothStep(CurrentTick, AimAngle / MathHelper.Pi * CurrentAim.TotalTicks, .2f);
                            }
                            
                        }
                    }
                    CurrentAim.Play(CurrentTick, false);
                }


            }
        }

        /// <summary>
        /// Facing seen last by the aim code, used to detect a turn.
        /// </summary>
        ProjectX.Gameplay.Soldier.Facing LastFacing = Facing.Left;

        #endregion
        #region Laser Weapons

        /// <summary>
        /// Casts from 80 units behind the GUIElement bone to 1200 units ahead along the hand
        /// rotation, mirrored for left facing, skipping the soldier's first body polygon. A miss
        /// places the end point at the ray's far end and clears LazerHit.
        /// </summary>
        private void UpdateLazerRay()
        {
            float time = 0;
            Segment seg;

            if (Soldier.FacingDirection == Facing.Right)
            {
                rayStart = Utility.GetVectorFromDistanceAndAngle(GUIElement.WorldPosition, -80, Soldier.RightHand.Rotation);
                seg.P1 = rayStart;
                seg.P2 = Utility.GetVectorFromDistanceAndAngle(GUIElement.WorldPosition, 1200, Soldier.RightHand.Rotation);
            }
            else
            {
                rayStart = Utility.GetVectorFromDistanceAndAngle(GUIElement.WorldPosition, 80, -Soldier.RightHand.Rotation);
                seg.P1 = rayStart;
                seg.P2 = Utility.GetVectorFromDistanceAndAngle(GUIElement.WorldPosition, -1200, -Soldier.RightHand.Rotation);
            }



            Vector2 intersectionNormal;

            Polygon poly = GlobalShare.CollisionEngine.RaycastOne(seg, out time, out intersectionNormal,
                Soldier.Body.Polygons[0], CollisionCatagory.Bullet);

            _lastRayHitPoint = (1f - time) * seg.P1 + time * seg.P2;

            if (poly == null)
            {
                LazerHit = false;
                _lastRayHitPoint = seg.P2;
            }        
            else
                LazerHit = true;

        }


        private Vector2 rayStart = Vector2.Zero;

        #endregion

        public WeaponState State;

        public int Ammo;
        public int AmmoTotal;

        public bool LimitAiming = false;

        /// <summary>
        /// Starts a swing only from Ready and when none is playing, and resets StopMelle so each
        /// swing can land one hit.
        /// </summary>
        public void MeleeAttack()
        {
            if (State == WeaponState.Ready)
            {
                if (!Melee.Active)
                {
                    StopMelle = false;
                    State = WeaponState.Melee;
                    Melee.Play(true);

                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Melee_Swing, Soldier);
                }
            }
        }




        /// <summary>
        /// Order per frame: clear IsFiring for an invisible soldier, run the state handler, then
        /// add elapsed time to FireTime, which grows in every state.
        /// </summary>
        public virtual void Update(float elapsedTime)
        {
            if (IsFiring && !Soldier.Visible)
                IsFiring = false;

            switch (State)
            {
                case WeaponState.Reloading:
                    {
                        if (CurrentReload == null)
                        {
                            State = WeaponState.Ready;
                        }
                        Reloading();

                        // After the first third of the reload, melee, or fire with rounds still
                        // loaded, cuts the reload short without moving ammo, so Ammo keeps its
                        // current value; with 30 ticks, the cut is allowed after tick 10.
                        if ((Soldier.Input.IsMeleeAttack ||(Soldier.Input.IsFiring && Ammo > 0)) && CurrentReload.CurrentTick > CurrentReload.TotalTicks / 3)
                        {
                            ReloadEndTextureShow();
                            State = WeaponState.Ready;
                            if (Soldier.Input.IsMeleeAttack)
                                MeleeAttack();
                            else if (Soldier.Input.IsFiring)
                                Fire(false);
                        }




                        break;
                    }

                case WeaponState.PuttingAway:
                    {
                        PuttingAway();
                        break;
                    }

                case WeaponState.GettingOut:
                    {
                        GettingOut();
                        break;
                    }

                case WeaponState.Melee:
                    {


                        // While the soldier rolls, nothing runs here, including the return to
                        // Ready.
                        if (Soldier.StateMachine.CurrentState.State != Soldier_State.Rolling)
                        {

                            // Between ticks 9 and 14 the soldier lunges 8.5 units per frame in the
                            // facing direction. After tick 12 and until a hit lands, player
                            // polygons overlapping the soldier's box are passed to MelleHit.
                            if (Melee.CurrentTick > 9 && Melee.CurrentTick < 14)
                            {
                                if (Soldier.FacingDirection == Facing.Left)
                                    Soldier.Position = new Vector2(Soldier.Position.X - 8.5f, Soldier.Position.Y);
                                else
                                    Soldier.Position = new Vector2(Soldier.Position.X + 8.5f, Soldier.Position.Y);

                                if (!StopMelle && Melee.CurrentTick > 12)
                                {
                                    GlobalShare.CollisionEngine.ContactManager.BroadPhase.Query(SoldierData.Soldier.SoldierPolygon.Aabb, CollisionCatagory.Player, CachedQueryMethod);
                                }
                            }
                            if (!Melee.Active)
                                State = WeaponState.Ready;
                        }
                        break;
                    }
                case WeaponState.Ready:
                case WeaponState.ThrowingItem:
                    {
                        UpdateReadyState(elapsedTime);
                        break;
                    }
            }
            FireTime += elapsedTime;
        }
        protected float CurrentTick;

        private Grenade _grenade;
        /// <summary>
        /// True from the moment a grenade is cooked until it is launched.
        /// </summary>
        public bool _liveGrenade = false;

        private int _muzzleFlashIndex = 0;
        protected Animation PutAwayAnimation;
        protected Animation GrenadeThrow;
        protected Animation GrenadeGetOut;
        protected Animation GrenadeAim;

        private static Texture2D FlashTexture;
        private static Vector2 FlashOrigin;
        private static Rectangle FlashSrcRect;

        /// <summary>
        /// Set by MelleHit when a swing lands, so later frames of the same swing do no further
        /// queries.
        /// </summary>
        private bool StopMelle;
        private Vector2 _lastRayHitPoint;
        protected Rectangle srcCrossHire;
        protected bool ClipPlayFinished;

        /// <summary>
        /// The setter computes the origin from srcCrossHire, so srcCrossHire must be set before the
        /// texture, as the constructor does through its out parameter.
        /// </summary>
        protected Texture2D CrossHireTexture
        {
            get { return _crossHireTexture; }
            set
            {
                _crossHireTexture = value;
                CrossHireOrigin = new Vector2(srcCrossHire.Width / 2, srcCrossHire.Height / 2);
            }
        }

        #region Constructors

        /// <summary>
        /// Loads the shared static content on first use, sets default slide and chamber cue names,
        /// loads the crosshair and the three grenade animations for the soldier's skeleton, and
        /// caches one MelleHit delegate for reuse by the melee query in Update.
        /// </summary>
        public Weapon(SoldierClassData sold)
        {
            SoldierData = sold;
            Soldier = sold.Soldier;

            // This one guard covers both MuzzleFlashTexture and RandomsSizes, so both are loaded
            // together exactly once.
            if(MuzzleFlashTexture.Count == 0)
            {
                MuzzleFlashTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent,"MuzzleFlash1"));
                MuzzleFlashTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "MuzzleFlash2"));
                MuzzleFlashTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "MuzzleFlash3"));                
                // The origin sits at the left edge, vertically centred, so a flash drawn at the
                // muzzle extends along its rotation.
                foreach(Sprite sp in MuzzleFlashTexture)
                    sp.Origin = new Vector2(0, sp.SourceRect.Height / 2);
                for (int i = 0; i < 15; i++)
                    RandomsSizes.Add(Utility.RandomBetween(.5f, 1.5f));
            }


            if (FlashTexture == null)
            {
                TextureDefinition texdef = TextureDefinition.GetTexture("texture1", "particle");

                FlashTexture = GlobalShare.SharedContent.Load<Texture2D>("particles/texture1");
                FlashSrcRect = texdef.SrcRect;
                FlashOrigin = new Vector2(FlashSrcRect.Width / 2, FlashSrcRect.Height / 2);

                redDot = new Sprite(GlobalShare.SharedContent.Load<Texture2D>("Textures/redDot"));
                redDot.Color = Color.Red;

            }
           

            SoundChamber = "Autoglock_Chamber";
            SoundSlideIn = "Autoglock_Slide_In";
            SoundSlideOut = "Autoglock_Slide_Out";
            Texture2D temp;
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "crossHair", out srcCrossHire, out temp);
            CrossHireTexture = temp;

            GrenadeThrow = Discord.SkeletalAnimation.xml.OpenAnimation(sold.Skeleton, Utility.GetXMLPath("Content/Animations/grenade_throw.an"));
            GrenadeGetOut = Discord.SkeletalAnimation.xml.OpenAnimation(sold.Skeleton, Utility.GetXMLPath("Content/Animations/grenade_getout.an"));
            GrenadeAim = Discord.SkeletalAnimation.xml.OpenAnimation(sold.Skeleton, Utility.GetXMLPath("Content/Animations/grenade_aim.an"));



            CachedQueryMethod = new QueryMethod(MelleHit);

        }

        /// <summary>
        /// Sets HasLazer only when a GUIElement bone exists and HasSlide only when r is set. It
        /// then finds the mount points and bones, starts holstered on the standing sets with both
        /// aim sets centred, and skins the weapon with the soldier's texture.
        /// </summary>
        protected void FinishLoading()
        {
            GUIElement = Attachment.Skeleton1.RootBone.GetChild(BoneType.GUIElement);
            if (GUIElement != null)
                HasLazer = true;

            if (r != null)
            {
                HasSlide = true;
            }

            Holster = Attachment.GetMountPoint("Holster");
            Hand = Attachment.GetMountPoint("Hand");
            Muzzle = Attachment.Skeleton1.RootBone.GetChild(BoneType.Muzzle);
            Ejection = Attachment.Skeleton1.RootBone.GetChild(BoneType.Unknown_11);
            Clip = Attachment.Skeleton1.RootBone.GetChild(BoneType.Plate);

            Attachment.CurrentMountPoint = Holster;

            CurrentAim = StandingAim;
            CurrentReload = StandingReload;

            StandingAim.SetTick(StandingAim.TotalTicks * .5f);
            CrouchedAim.SetTick(CrouchedAim.TotalTicks * .5f);

            var bg = GlobalShare.NativeResolution.X;
            // Overwrites the default Range: with a native width of 1280, ZoomValue 1 gives 1280 +
            // 256 = 1536, and ZoomValue .5 gives 1280 + 896 = 2176.
            Range = bg + (bg * (1f - ZoomValue + .2f));


            #region Blending

            StandingReload.Blend = true;
            PutAwayAnimation.Blend = true;
            CouchedReload.Blend = true;
            StandingAim.Blend = true;
            CrouchedAim.Blend = true;

            #endregion

            Attachment.Skeleton1.Texture = SoldierData.Skeleton.Texture;
        }

        #endregion
        #region Misc

        Discord.Collisions.QueryMethod CachedQueryMethod;
        /// <summary>
        /// Broad-phase callback for one polygon. It skips the attacker, inactive soldiers, those
        /// with negative Life and invincible ones; outside deathmatch it also skips teammates. A
        /// hit deals 200 melee damage, spawns blood around the attacker's weapon and position, and
        /// sets StopMelle.
        /// </summary>
        private bool MelleHit(Polygon obj)
        {

            Soldier sold = obj._body.Tag as Soldier;

            if (sold != Soldier && sold.Active && sold.Life >= 0 && !sold.IsInvincible)
            {

                if (GlobalShare.world.GameType != GameType.Deathmatch)
                    if (sold.PlayerData.Team == Soldier.PlayerData.Team) return false;

                sold.Damage(Soldier, DamageType.Melee, 200f);
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Melee_Hit, sold);

                GlobalShare.Layers.AddBlood(Position, Soldier.Velocity);
                GlobalShare.Layers.AddBlood(Position, Soldier.Velocity);
                GlobalShare.Layers.AddBlood(Position, Soldier.Velocity);

                GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood_Large, Soldier.Position);
                GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood_Large, Soldier.Position);
                GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood_Large, Soldier.Position);
                GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood_Large, Soldier.Position);
                StopMelle = true;
                return true;
            }

            return false;
        }
        /// <summary>
        /// Drawn only when not using a gamepad, rotated by AimAngle, which is negated for left
        /// facing.
        /// </summary>
        public virtual void DrawCrossHire(SpriteBatch sb)
        {
            if (!GlobalShare.IsGamepad)
            {
                if (Soldier.FacingDirection == Facing.Right)
                {
                    sb.Draw(CrossHireTexture, Soldier.CrossHairPosition, srcCrossHire, Color.White, AimAngle, CrossHireOrigin, 1.0f,
                                   SpriteEffects.None, 0f);
                }
                else
                {
                    sb.Draw(CrossHireTexture, Soldier.CrossHairPosition, srcCrossHire, Color.White, -AimAngle, CrossHireOrigin, 1.0f,
                                   SpriteEffects.None, 0f);
                }
            }
        }

        #endregion

        /// <summary>
        /// During a reload with the clip in hand, draws the clip sprite at the left hand, rotation
        /// mirrored for left facing, at the hand's layer depth.
        /// </summary>
        public virtual void Draw(SpriteBatch sb)
        {

            if (ClipinHand && State == WeaponState.Reloading)
            {
                float leftHand = Soldier.LeftHand.Rotation;
                if (Soldier.FacingDirection == Facing.Left)
                    leftHand = -leftHand;

                sb.Draw(Clip.Texture, Soldier.LeftHand.WorldPosition, Clip.Rectangle, Color.White,
                    leftHand, Clip.Origin, Clip.Scale * ProjectileSize, SpriteEffects.None, Soldier.LeftHand.LastLayerDepth);
            }
        }


        /// <summary>
        /// For each shot, steps to the next flash sprite and the next random size. Facing left
        /// rotates it by the negated hand rotation minus pi; a faint glow scaled 15 is drawn under
        /// it.
        /// </summary>
        public virtual void DrawAdditive(SpriteBatch sb)
        {
            if (IsFiring)//muzzle flash
            {


                _muzzleFlashIndex++;
                if (_muzzleFlashIndex >= MuzzleFlashTexture.Count)
                    _muzzleFlashIndex = 0;
                Color _RippleColor = new Color(1f, 1f, 1f, 1f);

                if(Soldier.FacingDirection == Facing.Left)
                    MuzzleFlashTexture[_muzzleFlashIndex].Draw(sb, Muzzle.WorldPosition, _RippleColor, -Soldier.RightHand.Rotation - MathHelper.Pi, _randSize);
                else
                    MuzzleFlashTexture[_muzzleFlashIndex].Draw(sb, Muzzle.WorldPosition, _RippleColor, Soldier.RightHand.Rotation , _randSize);


                sb.Draw(FlashTexture, Muzzle.WorldPosition, FlashSrcRect, new Color(255, 222, 222, 50), 0.0f,
                FlashOrigin, 15.0f, SpriteEffects.None, 0.0f);
                IsFiring = false;
            }

            // The laser is drawn only for a local, living soldier in Ready, and only when the hit
            // point is at least as far from the soldier as the laser bone; the red dot marks
            // actual hits.
            if (Soldier.IsLocal && HasLazer)
            {
                if (State == WeaponState.Ready && Soldier.Life > 0)
                {
                    float distance =  Vector2.Distance( _lastRayHitPoint, Soldier.Position);
                    float distance1 = Vector2.Distance(GUIElement.WorldPosition, Soldier.Position);
                    if (distance >= distance1)
                    {

                        GraphicUtil.LineBrush1.Draw(sb, GUIElement.WorldPosition, _lastRayHitPoint, 0, _lazer);
                        if (LazerHit )
                            redDot.Draw(sb, _lastRayHitPoint);
                    }
                }
            }
        }
    }


}
