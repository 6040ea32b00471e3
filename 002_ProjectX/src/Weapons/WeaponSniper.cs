/*
 * Bolt-action sniper weapon built on Rifle. The constructor loads the scope and arrow textures
 * once for all instances, opens its animations and sets its firing stats. Fire spends a round,
 * launches a projectile and sets _recoke. UpdateReadyState then keeps the weapon Sleeping for a
 * short delay, plays the bolt animation with its sound, ejects one shell halfway through and
 * returns to Ready when the animation ends. For a local scoped soldier the same update fades the
 * scope overlay and clamps the camera, while UpdateRay raycasts from the muzzle to flag a blocked
 * line of sight that DrawCrossHire shows in red.
 */
using System;
using System.Linq;
using Discord;
using Discord.Collisions;
using Discord.Debug;
using Discord.Particles;
using Discord.SkeletalAnimation;
using Discord.Tween;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;
using ProjectX.Graphics;
using ProjectX.Graphics.Debris;
using ProjectX.Weapons;

namespace ProjectX.Weapons
{
    public class WeaponSniper : Rifle
    {
        /// <summary>
        /// Static but assigned by every constructor, so all instances share the same cue name.
        /// </summary>
        private static string SoundBoltAction;

        /// <summary>
        /// These static resources are shared by every sniper and loaded only by the first
        /// constructor, guarded by _scopeTexture being null.
        /// </summary>
        private static RectangleBrush _rectangle;
        private static Vector2 _scopeOrigin;
        private static Texture2D _scopeTexture;

        private static Texture2D _arrowTexture;
        private static Rectangle _srcarrowTexture;
        private readonly Animation _recokeAnimation;

        /// <summary>
        /// Time added by UpdateReadyState during the first recock phase; the bolt action starts
        /// once it passes 0.5.
        /// </summary>
        private float ElapsedRecoke;
        /// <summary>
        /// Climbs by 0.001 per ray update while the sniper ray is blocked, until it reaches 1, and
        /// drops to 0 as soon as the ray is clear.
        /// </summary>
        private float HitSpeed;
        private Vector2 _aimPosition;
        private float _blockedAlpha;
        /// <summary>
        /// True from a shot until the bolt animation finishes; while it is set, Fire refuses to
        /// shoot.
        /// </summary>
        public bool _recoke;
        /// <summary>
        /// Reset to zero whenever the ray is clear or the soldier is not scoped; the end of a bolt
        /// cycle zooms a local scoped soldier's camera to 5 only when this is nonzero.
        /// </summary>
        private float _scopeAlpha;
        /// <summary>
        /// Scope overlay opacity: it rises by 0.1 per update while scoped in and falls by 0.3 when
        /// not, and the overlay is drawn only while it is above zero.
        /// </summary>
        public float _scopeInOutAlpha;

        /// <summary>
        /// Set by each shot and cleared when its casing is spawned, so one casing comes out per
        /// bolt cycle.
        /// </summary>
        private bool _shell;


        /// <summary>
        /// Crosshair position from the last update with a clear ray, or the muzzle position when
        /// not scoped.
        /// </summary>
        private Vector2 _lastGoodPosition = Vector2.Zero;

        /// <summary>
        /// Whether the last local ray from the muzzle hit a polygon; leaving that state restores
        /// the sniper zoom.
        /// </summary>
        private bool blocked;


        /// <summary>
        /// True while the bolt animation of the second recock phase runs.
        /// </summary>
        public bool recokeSecondPhase;
        private Vector2 savePosition;

        /// <summary>
        /// Unscoped range. Fire puts it back into Range for unscoped shots, and scoped shots never
        /// go below it.
        /// </summary>
        private float preRange;
        /// <summary>
        /// Soldier position recorded on each update while not scoped, so during sniping it holds
        /// where sniping began.
        /// </summary>
        private Vector2 LastPostion;
        private Segment segment;
        /// <summary>
        /// End of a remote soldier's aim line: the first hit along the muzzle-to-crosshair segment,
        /// or the crosshair itself.
        /// </summary>
        private Vector2 SniperRay;


        public WeaponSniper(WeaponManager weaponmanager)
            : base(weaponmanager.SoldierData)
        {
            if (_scopeTexture == null)
            {
                _scopeTexture = GlobalShare.SharedContent.Load<Texture2D>("Textures/Scope");
                _scopeOrigin = new Vector2(_scopeTexture.Width / 2, _scopeTexture.Height / 2);
                _rectangle = new RectangleBrush(600, 600, Color.White, Color.White);
                _rectangle.Load(GlobalShare.GraphicsDevice);
                Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "point1", out _srcarrowTexture,
                    out _arrowTexture);
            }

            Recoil = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_ak_recoil.an"));
            _recokeAnimation = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/striker_sniper_recoke.an"));
            Recoil.AnimationPlayType1 = AnimationPlayType.ClampReverse;
            StandingAim =
                xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/striker_sniper_aim.an"));
            IdleAnimation = xml.OpenAnimation(SoldierData.Skeleton,
                Utility.GetXMLPath("Content/Animations/striker_sniper_aim_idle.an"));
            CrouchedAim =
                xml.OpenAnimation(SoldierData.Skeleton,
                    Utility.GetXMLPath("Content/Animations/striker_sniper_aim_crouched.an"));
            StandingReload =
                xml.OpenAnimation(SoldierData.Skeleton,
                    Utility.GetXMLPath("Content/Animations/striker_sniper_reload.an"));
            CouchedReload = StandingReload;
            PutAwayAnimation = xml.OpenAnimation(SoldierData.Skeleton,
                Utility.GetXMLPath("Content/Animations/light2_ak_getout.an"));
            _putAwayClimb = xml.OpenAnimation(SoldierData.Skeleton,
                Utility.GetXMLPath("Content/Animations/light2_ak_getoutclimb.an"));
            Melee = xml.OpenAnimation(SoldierData.Skeleton, Utility.GetXMLPath("Content/Animations/light2_rifle_melee2.an"));
            Attachment = SoldierData.Skeleton.GetAttachment("sniper");
            xml.OpenAnimation(Attachment.Skeleton1,
                Utility.GetXMLPath("Content/Animations/ak_reload.an"));
            Holster = Attachment.GetMountPoint("Holster");
            Hand = Attachment.GetMountPoint("Hand");
            _recokeAnimation.Blend = true;
            WeaponType = WeaponType.Sniper;

            SoundDryfire = "Sniper_Dryfire";
            SoundFire = "Sniper_Fire";
            SoundBoltAction = "Sniper_BoltAction";
            IsAuto = false;
            FireRate = .3f;
            AmmoMaxClip = 6;
            ZoomValue = .64f;
            AmmoMax = 18;
            Damage = 60f;
            Accruacy = 0;
            ProjectileSpeed = 100f;
            ProjectileSize = 2f;
            // preRange is read after FinishLoading, so it holds Range as it stands once loading
            // completes.
            FinishLoading();
            preRange = Range;
        }


        public bool BlockedView
        {
            get { return _blockedAlpha > 0; }
        }

        /// <summary>
        /// Drops any bolt cycle and scope fade, so the weapon restarts with no pending recock and
        /// the overlay hidden.
        /// </summary>
        public override void CleanUp()
        {
            if (_recokeAnimation.Active)
                _recokeAnimation.Stop();
            recokeSecondPhase = false;
            _scopeInOutAlpha = 0;
            _recoke = false;
            recokeSecondPhase = false;
            base.CleanUp();
        }

        public override void Fire(bool wasFiring)
        {
            // Shooting is refused unless the weapon is Ready, when a semi-auto trigger was already
            // held on the previous check, or while either recock phase is under way.
            if (State != WeaponState.Ready)
                return;
            if (!IsAuto & wasFiring)
                return;
            if (_recoke || recokeSecondPhase)
                return;


            // Unscoped shots use the base range. Scoped shots reach 1.2 times the distance to the
            // crosshair but never less than preRange: with preRange 800, a crosshair 1000 away
            // gives 1200 and one 500 away gives 800.
            if (!Soldier.IsSniping)
            {
                Range = preRange;
                _recokeAnimation.Speed = .001f;
            }
            else
            {
                Range = MathHelper.Max(Vector2.Distance(Soldier.Position, Soldier.CrossHairPositionWorld) * 1.2f, preRange);
                _recokeAnimation.Speed = 1.2f;
            }
            Vector2 hitPoint = Vector2.Zero;
            // The shot is checked before the ammo test, so it runs on dry fires too, but its
            // result is used only when a round is actually fired.
            Body ob = CheckShoot(ref hitPoint);
            if (!_recokeAnimation.Active)
            {
                ElapsedforIdle = 0f;
                FireTime = 0f;
                // With an empty clip it reloads if any reserve remains, and plays the dry-fire cue
                // only on a fresh press so a held trigger does not repeat it.
                if (Ammo <= 0)
                {
                    if (AmmoTotal > 0)
                        Reload();
                    if (!wasFiring)
                        GlobalShare.AudioEngine.PlayCue(SoundDryfire, Soldier);
                }
                else
                {
                    Ammo--;

                    if (Soldier.IsLocal)
                    {
                        GlobalShare.HUD.UpdateAmmoClip();

                    }
                    // Starts the recock cycle that UpdateReadyState drives; ElapsedRecoke restarts
                    // from zero for the delay phase.
                    _recoke = true;
                    recokeSecondPhase = false;
                    ElapsedRecoke = 0f;
                    if (!Recoil.Active)
                        Recoil.Play(true);
                    float ai;
                    // Airborne shots add a random spread of up to 0.3 radians either way to the
                    // hand rotation; grounded shots follow the hand exactly.
                    if (Soldier.StateMachine.CurrentState.State == Soldier_State.Jumping ||
                        Soldier.StateMachine.CurrentState.State == Soldier_State.Falling)
                    {
                        ai = Utility.RandomBetween(Soldier.RandomValues, -.3f, .3f);
                        AimingVector = Utility.RadiansToVector2(Soldier.RightHand.Rotation + ai);
                    }
                    else
                        AimingVector = Utility.RadiansToVector2(Soldier.RightHand.Rotation);
                    // Mirrors X for a left-facing soldier, matching the mirrored angles used
                    // elsewhere in this class.
                    if (Soldier.FacingDirection == Facing.Left)
                    {
                        AimingVector.X = -AimingVector.X;
                    }
                    Vector2 p = Muzzle.WorldPosition;
                    Projectile q = GlobalShare.ProjectileManager.GetProjectile();
                    // Scoped shots travel along the soldier's AimVector, unscoped ones along the
                    // hand-derived AimingVector; both use the range chosen above.
                    if (Soldier.IsSniping)
                        q.Initialize(Soldier, p, Soldier.AimVector*ProjectileSpeed, Range, WeaponType, ProjectileSize);
                    else
                        q.Initialize(Soldier, p, AimingVector*ProjectileSpeed, Range, WeaponType, ProjectileSize);

                    IsFiring = true;
                    GlobalShare.AudioEngine.PlayCue(SoundFire, Soldier);
                    _shell = true;
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.RifleShot, Muzzle);
                    // When CheckShoot found a body, the new projectile is handed that body and the
                    // hit point straight away.
                    if (ob != null)
                        q.ImmediateKill(hitPoint, ob);


                }
            }
        }

        public override void PutAway()
        {
            // Scoping is cancelled even when the weapon is not Ready and the put-away is refused.
            if (Soldier.IsSniping)
                Soldier.IsSniping = false;
            if (State != WeaponState.Ready)
                return;
            AnchoredPoint = false;
            State = WeaponState.PuttingAway;
        }

        public override void GetOut()
        {
            State = WeaponState.GettingOut;
            // Getting out plays the put-away animation in reverse; GettingOut watches it to swap
            // the mount point and finish.
            PutAwayAnimation.PlayPriorityReverse();
        }

        protected override void PuttingAway()
        {
            if (Attachment.CurrentMountPoint != Holster)
                Attachment.CurrentMountPoint = Holster;
            base.PuttingAway();
        }

        protected override void GettingOut()
        {
            base.GettingOut();
            // At frame 4 of the reversed animation the weapon moves from the holster to the hand
            // mount; the state returns to Ready once the animation stops.
            if (PutAwayAnimation.CurrentFrame == 4)
            {
                if (Attachment.CurrentMountPoint != Hand)
                    Attachment.CurrentMountPoint = Hand;
            }
            if (!PutAwayAnimation.Active)
            {
                State = WeaponState.Ready;
            }
        }

        public override void Reload()
        {
            // No reload is allowed during the bolt animation; otherwise scoping is cancelled
            // before the base reload starts.
            if (!_recokeAnimation.Active)
            {
                if (SoldierData.Soldier.IsSniping)
                {
                    SoldierData.Soldier.IsSniping = false;
                }
                base.Reload();
            }
        }

        public override void UpdateReadyState(float elapsedTime)
        {
            // Recock cycle: first ElapsedRecoke accumulates while State is forced to Sleeping, so
            // Fire is refused. Once it passes 0.5 the bolt cue and animation start, and later
            // updates wait for the animation to end.
            if (_recoke)
            {
                if (!CurrentAim.Active)
                {
                    base.UpdateReadyState(elapsedTime);
                }
                if (ElapsedRecoke > .5f)
                {
                    if (!recokeSecondPhase)
                    {
                        if (Soldier.IsSniping)
                        {
                            if (Soldier.IsLocal)
                            {
                            }
                            else
                                UpdateRemoteSniperRay();
                        }
                        GlobalShare.AudioEngine.PlayCue(SoundBoltAction, Soldier);
                        _recokeAnimation.Play(true);
                        // Bolt speed is 0.5 unscoped and 1.2 scoped, so scoped shots recock
                        // faster.
                        if (!Soldier.IsSniping)
                            _recokeAnimation.Speed = 0.5f;
                        else
                            _recokeAnimation.Speed = 1.2f;
                        recokeSecondPhase = true;
                    }
                    else
                    {
                        // The end of the bolt animation clears both flags and restores Ready; a
                        // local scoped soldier with nonzero _scopeAlpha also gets the camera zoom
                        // set to 5.
                        if (!_recokeAnimation.Active)
                        {
                            State = WeaponState.Ready;
                            _recoke = false;
                            recokeSecondPhase = false;
                            if (Soldier.IsLocal && Soldier.IsSniping)
                            {
                                if (_scopeAlpha == 0)
                                {
                                }
                                else
                                {
                                    GlobalShare.Camera.TargetZoom = 5f;
                                }
                            }
                        }
                        else if (_shell && _recokeAnimation.CurrentTick > _recokeAnimation.TotalTicks/2f)
                        {
                            // Halfway through the bolt animation one casing is ejected from the
                            // Ejection point. Its direction is the hand angle (negated when facing
                            // left) minus a random 1.5 to 1.6 radians.
                            _shell = false;
                            float v = Soldier.RightHand.Rotation;
                            if (Soldier.FacingDirection == Facing.Left)
                            {
                                v = -v;
                            }
                            Vector2 aiVector = Utility.RadiansToVector2(-Utility.RandomBetween(1.5f, 1.6f) + v);
                            DebrisManagment.SpawnDebris(Ejection.WorldPosition, aiVector, DebrisType.GoldShell);
                        }
                    }
                }
                else
                {
                    ElapsedRecoke += elapsedTime;
                    // Forced to Sleeping on every update of the delay, so State never reads Ready
                    // between the shot and the bolt.
                    State = WeaponState.Sleeping;
                }
            }
            else
            {
                // Outside a recock, the ray, the remote aim line and the base update run only
                // while no bolt animation is active.
                if (!_recokeAnimation.Active)
                {
                    UpdateRay();
                    if (!Soldier.IsLocal)
                    {
                        if (Soldier.IsSniping)
                        {
                            UpdateRemoteSniperRay();
                        }
                    }
                    base.UpdateReadyState(elapsedTime);
                }
            }
            if (Soldier.IsLocal)
            {
                if (Soldier.IsSniping)
                {
                    // Moving more than 150 units from where sniping began cancels it and returns
                    // before any camera or fade change this update.
                    float a = Vector2.Distance(LastPostion, SoldierData.Soldier.Position);
                    if (a > 150f)
                    {
                        Soldier.IsSniping = false;
                        return;
                    }
                    // During the bolt animation the camera is unclamped. Otherwise the scope fades
                    // in by 0.1 per update, about ten updates from zero, and the camera is clamped
                    // once the fade reaches 1.
                    if (recokeSecondPhase)
                    {
                        if (Soldier.CameraPosition.Clamp)
                            Soldier.CameraPosition.Clamp = false;
                    }
                    else
                    {
                        if (_scopeInOutAlpha < 1)
                        {
                            _scopeInOutAlpha += .1f;
                        }
                        else
                        {
                            if (!Soldier.CameraPosition.Clamp)
                                Soldier.CameraPosition.Clamp = true;
                        }
                    }
                }
                else
                {
                    LastPostion = Soldier.Position;
                    // Fading out unclamps the camera and drops the fade by 0.3 per update: from 1
                    // it goes 0.7, 0.4, 0.1, then to about -0.2, where the check stops it.
                    if (_scopeInOutAlpha > 0)
                    {
                        if (Soldier.CameraPosition.Clamp)
                            Soldier.CameraPosition.Clamp = false;
                        _scopeInOutAlpha -= .3f;
                    }
                }
            }
        }

        private void UpdateRay()
        {
            // Only a local scoped soldier casts the ray; every other case just resets
            // _lastGoodPosition to the muzzle and _scopeAlpha to zero.
            if (Soldier.IsLocal && Soldier.IsSniping)
            {
                var t = 0f;
                segment = new Segment();

                // The segment runs from the muzzle for the crosshair's distance, but along the
                // hand rotation rather than straight at the crosshair; for a left-facing soldier
                // both distance and angle are negated to mirror it.
                float r = Vector2.Distance(Muzzle.WorldPosition, Soldier.CrossHairPositionWorld);
                segment.P1 = Muzzle.WorldPosition;
                if (Soldier.FacingDirection == Facing.Right)
                    segment.P2 = Muzzle.WorldPosition.GetVectorFromDistanceAndAngle(r, Soldier.RightHand.Rotation);
                else
                    segment.P2 = Muzzle.WorldPosition.GetVectorFromDistanceAndAngle(-r, -Soldier.RightHand.Rotation);
                Vector2 op = Vector2.Zero;
                // The raycast is passed the soldier's own polygon along with the segment; a hit
                // marks the view blocked and saves the crosshair position.
                Polygon pol = GlobalShare.CollisionEngine.RaycastOne(segment, out t, out op, Soldier.SoldierPolygon);
                Vector2 p = (1 - t)*segment.P1 + t*segment.P2;
                if (pol != null)
                {
                    if (!blocked)
                    {
                        blocked = true;
                    }
                    savePosition = Soldier.CrossHairPositionWorld;
                    if (HitSpeed < 1)
                        HitSpeed += .001f;

                }
                else
                {
                    HitSpeed = 0f;
                    // Only the change from blocked to clear restores the sniper zoom, so a clear
                    // ray does not reset the zoom on every update.
                    if (blocked)
                    {
                        blocked = false;
                        GlobalShare.Camera.TargetZoom = Settings.SniperZoom;
                    }
                    _scopeAlpha = 0f;
                    blocked = false;
                    _lastGoodPosition = Soldier.CrossHairPositionWorld;
                }
            }
            else
            {
                _lastGoodPosition = Muzzle.WorldPosition;
                _scopeAlpha = 0f;
            }
        }

        private void UpdateRemoteSniperRay()
        {
            // This local segment goes straight from the muzzle to the crosshair, unlike the local
            // ray, which follows the hand angle.
            Segment segment = new Segment();
            segment.P1 = Muzzle.WorldPosition;
            segment.P2 = Soldier.CrossHairPositionWorld;
            Vector2 op = Vector2.Zero;
            float t = 0f;
            Polygon pol = GlobalShare.CollisionEngine.RaycastOne(segment, out t, out op, Soldier.SoldierPolygon);
            // t is the hit fraction along the segment; for example 0.25 puts SniperRay a quarter
            // of the way from the muzzle to the crosshair.
            if (pol != null)
                SniperRay = (1 - t) * segment.P1 + t * segment.P2;
            else
            {
                SniperRay = segment.P2;
            }
        }

        public override void DrawCrossHire(SpriteBatch sb)
        {
            // Nothing is drawn for a dead soldier.
            if (Soldier.Life > 0)
            {
                if (_scopeInOutAlpha > 0f)
                {
                    Vector2 screencenter = new Vector2(GlobalShare.NativeResolution.X/2, GlobalShare.NativeResolution.Y/2);
                    // Draws two 20-pixel lines mirrored above and below screen centre, spaced by 4
                    // pixels per tick between the tick matching AimAngle and the current tick. For
                    // example, AimAngle pi/2, 40 total ticks and tick 18 give (20 - 18) * 4 = 8
                    // pixels.
                    var toffset = ((AimAngle/MathHelper.Pi)*CurrentAim.TotalTicks - CurrentTick)*4;
                    Vector2 scopepoint1 = new Vector2(screencenter.X - 10, screencenter.Y + toffset);
                    Vector2 scopepoint2 = new Vector2(screencenter.X + 10, screencenter.Y + toffset);
                    GraphicUtil.LineBrush1.Draw(sb, scopepoint1, scopepoint2, 0, Color.Black);
                    scopepoint1 = new Vector2(screencenter.X - 10, screencenter.Y - toffset);
                    scopepoint2 = new Vector2(screencenter.X + 10, screencenter.Y - toffset);
                    GraphicUtil.LineBrush1.Draw(sb, scopepoint1, scopepoint2, 0, Color.Black);
                    float t = Soldier.RightHand.Rotation;

                    Color p = Color.Black;
                    // The direction arrow turns red while the ray is blocked.
                    if (blocked)
                        p = Color.Red;
                    // The arrow sits 160 pixels from centre along the hand angle. For a
                    // left-facing soldier the angle is negated; for a right-facing one the
                    // distance is negated and the sprite flipped.
                    if (Soldier.FacingDirection == Facing.Left)
                    {
                        Vector2 pot1 = Utility.GetVectorFromDistanceAndAngle(screencenter, 160, -t);
                        sb.Draw(_arrowTexture, pot1, _srcarrowTexture, p, -t, new Vector2(5.5f, 5.5f), 1f,
                            SpriteEffects.None, 0f);
                    }
                    else
                    {
                        Vector2 pot1 = Utility.GetVectorFromDistanceAndAngle(screencenter, -160, t);
                        sb.Draw(_arrowTexture, pot1, _srcarrowTexture, p, t, new Vector2(5.5f, 5.5f), 1f,
                            SpriteEffects.FlipHorizontally, 0f);
                    }
                    // The scope texture is centred on the screen and faded by _scopeInOutAlpha.
                    Color c = new Color(1f, 1f, 1f, _scopeInOutAlpha);
                    sb.Draw(_scopeTexture, screencenter, null, c, 0, _scopeOrigin, 1, SpriteEffects.None, 0);
                }
                if (Soldier.IsSniping)
                {
                    // The blocked-view rectangle is drawn only when fully scoped in and
                    // BlockedView holds; unscoped soldiers get the base crosshair instead.
                    if (BlockedView && _scopeInOutAlpha >= 1)
                    {
                        Color b = Color.White*_blockedAlpha;
                        Color a = Color.Black*_scopeAlpha;
                        _rectangle.Draw(sb, _scopeOrigin + new Vector2(30f, 60f), a);
                    }
                }
                else
                {
                    base.DrawCrossHire(sb);
                }
            }
        }

        public override void DrawAdditive(SpriteBatch sb)
        {
            // Additive effects are drawn only while the soldier is visible.
            if (SoldierData.Soldier.Visible)
                base.DrawAdditive(sb);
        }
    }
}
