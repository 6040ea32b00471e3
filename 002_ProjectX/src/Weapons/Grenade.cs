/*
 * Implements a thrown grenade with a three-second fuse, built on a physics body with a 16-by-16
 * square hull. Cook arms it at the hand, UpdateCook keeps it pinned there and re-aims it, and
 * Launch releases it. Update counts the fuse down, steps physics only after release, and calls
 * Explode when time runs out. Flight contacts go through GroundHit. Explode hands every player
 * polygon in its blast box to Collisions, which applies line-of-sight falloff damage.
 */
using Discord;
using Discord.Collisions;
using Discord.Collisions.Common;
using Discord.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Audio;
using ProjectX.Gameplay.Soldier;
using System;
using System.Collections.Generic;

namespace ProjectX.Weapons
{
    public class Grenade : IPoolable, IAudioEmitter, IParticleMasterPosition
    {
        public static Texture2D ExplosiveGrenade;
        public static Texture2D FlashTexture;
        public static int TotalCount;

        /// <summary>
        /// Most properties below forward to this body, so Position, Alive, Used and Rotation live
        /// only here.
        /// </summary>
        private readonly DynamicBody _body;

        public Soldier Owner;
        public Vector2 Target;
        public bool IsCooking;
        public int NodeTestCount;
        /// <summary>
        /// Set once in the constructor so every explosion reuses one delegate for Collisions.
        /// </summary>
        private QueryMethod CachedQueryMethod;
        private Vector2 TestVector = new Vector2();
        private float acumilatave = 0;
        private int index = 0;
        private bool PreCheck = false;
        public static Rectangle FlashSrcRect;
        public static Vector2 FlashOrigin;
        public float Alpha = 1;
        /// <summary>
        /// Fuse seconds left. Cook resets it to 3, and Update subtracts elapsed time even while the
        /// grenade is not alive.
        /// </summary>
        public float CurrentTime = 3;
        private int Lastangle;

        public Vector2 ParticlePosition
        {
            get { return _body.Position; }
        }

        /// <summary>
        /// Registers GroundHit as the body's contact callback and limits collisions to ground and
        /// player polygons. Setting Position clears Alive, so a new grenade stays inert until Cook.
        /// The body tag lets collision code reach the grenade from a polygon.
        /// </summary>
        public Grenade(GraphicsDevice gd)
        {
            var body = new List<Vector2>();
            body.Add(new Vector2(-8, 8));
            body.Add(new Vector2(-8, -8));
            body.Add(new Vector2(8, -8));
            body.Add(new Vector2(8, 8));

            _body = new DynamicBody(body);
            _body.Initialize(GroundHit);
            _body.Body.Polygons[0].CollidesWith = CollisionCatagory.Ground | CollisionCatagory.Player;
            CachedQueryMethod = Collisions;
            Position = Vector2.Zero;
            Target = Vector2.Zero;

            _body.Body.Tag = this;
        }

        public Vector2 Position
        {
            get { return _body.Position; }
            // Writing through this setter stops physics. Cook, UpdateCook and Launch write
            // _body.Position directly so Alive survives.
            set
            {
                _body.Position = value;
                _body.Alive = false;
            }
        }

        private bool Alive 
        {
            get { return _body.Alive; }
            set { _body.Alive = value; }
        }

        public float Rotation
        {
            get { return _body.Rotation; } 
            set { _body.Rotation = value; }
        }

        public int Index { get; set; }

        public bool Used
        {
            get { return _body.Used; }
            set { _body.Used = value; }
        }

        private bool IncrementDown = true;

        public bool ShowGlow = false;

        /// <summary>
        /// Returns Used, which Explode clears, so the result turns false on the call that
        /// detonates.
        /// </summary>
        public bool Update(float Elapsed)
        {
            CurrentTime -= Elapsed;
            if (Alive)
            {
                if (!IsCooking)
                {
                    PreCheck = false;
                    _body.Update(Elapsed);
                }
                else if (Owner.IsLocal)
                {
                    // If the local thrower dies while holding it, cooking ends with zero velocity,
                    // so later updates step physics from rest at the held spot. The fuse keeps
                    // running.
                    if (Owner.Life <= 0)
                    {
                        IsCooking = false;
                        _body.Velocity = Vector2.Zero;
                    }
                }
            }

            // The fuse also runs while cooking, so a grenade held for 3 seconds explodes in hand.
            if (CurrentTime <= 0)
            {
                Explode();
            }

            // Pulses the glow after release. SmoothStep with amount 0.1 moves Alpha 0.028 of the
            // way to the target per call (0.1²·(3−2·0.1)), so from 1 the next value is 0.972.
            // Alpha fades to 0.05, climbs back to 0.5, then repeats.
            if (!IsCooking)
            {
                if (IncrementDown)
                {
                    Alpha = MathHelper.SmoothStep(Alpha, 0, 0.1f);
                }
                else
                {
                    Alpha = MathHelper.SmoothStep(Alpha, 1, 0.1f);
                }
                if (Alpha <= 0.05f && IncrementDown)
                    IncrementDown = false;
                else if (Alpha >= 0.5f && !IncrementDown)
                    IncrementDown = true;
            }

            return Used;
        }

        /// <summary>
        /// Run this once before grenades are used. Each call appends eight entries to both shared
        /// node lists, which Cook then overwrites by index.
        /// </summary>
        public static void Initialize(ContentManager cnt, GraphicsDevice gd)
        {
            ExplosiveGrenade = cnt.Load<Texture2D>("Textures/Skeletons/grenade");
            var sdr = TextureDefinition.GetTexture("texture1", "particle");
            FlashTexture = cnt.Load<Texture2D>("particles/texture1");
            FlashSrcRect = sdr.SrcRect;
            FlashOrigin = new Vector2(FlashSrcRect.Width / 2, FlashSrcRect.Height / 2);

            for (int i = 0; i < 8; i++)
            {
                _aimnodes.Add(new Vector2());
                _tmpNodes.Add(new Vector2());
            }
        }

        /// <summary>
        /// Clears Used and Alive, plays effects, then queries players in a square 400 units each
        /// way. Targets near the box corners lie beyond 400 units and get no damage from the
        /// falloff in Collisions.
        /// </summary>
        public void Explode()
        {
            GlobalShare.AudioEngine.PlayCue(SoundEffects.Grenade_Explode, this);
            Used = false;
            Alive = false;
            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.GrenadeExplosion, Position);
            GlobalShare.Layers.AddCharMark(Position);
            AABB aabb;
            aabb.LowerBound = new Vector2(Position.X - 400, Position.Y - 400);  
            aabb.UpperBound = new Vector2(Position.X + 400, Position.Y + 400);
            GlobalShare.CollisionEngine.ContactManager.BroadPhase.Query(aabb, CollisionCatagory.Player, CachedQueryMethod);
        }

        /// <summary>
        /// Gives the grenade a fresh 3-second fuse, places the wrapper and the physics body at the
        /// hand, and stores a throw velocity of angle times 25. Every static aim node is reset to
        /// the start point; the lists are shared by all grenades.
        /// </summary>
        public void Cook(Vector2 position, Vector2 angle)
        {
            TestVector = position;
            _body.Position = position;
            _body.Body.SetPosition(position);
            Used = true;
            Alive = true;
            IsCooking = true;
            CurrentTime = 3;
            NodeTestCount = 0;
            index = 0;
            acumilatave = 0;

            _body.Velocity = angle * 25;

            TestVector = _body.Position;
            index = 0;
            PreCheck = true;
            _body.friction = 0.1f;
            _body.Elapsed = 0;

            for (int i = 0; i < _tmpNodes.Count; i++)
            {
                _tmpNodes[i] = TestVector;
                _aimnodes[i] = TestVector;
            }
        }

        /// <summary>
        /// Re-arms friction, body time and velocity when PreCheck was cleared or the tick changed.
        /// Update clears PreCheck after release. The grenade is then pinned to position.
        /// </summary>
        public void UpdateCook(Vector2 position, Vector2 angle, int tick)
        {
            if (!PreCheck || tick != Lastangle)
            {
                _body.friction = 0.1f;
                _body.Elapsed = 0;
                acumilatave = 0;
                TestVector = _body.Position;
                index = 0;
                PreCheck = true;
                _body.Velocity = angle * 25;
                Lastangle = tick;
            }

            _body.Position = position;
            _body.Body.SetPosition(position);
        }

        /// <summary>
        /// Casts a ray against ground from the owner's right shoulder to one velocity step past the
        /// grenade, ignoring the owner's upper-body hitbox. On a hit the grenade stops at the hit
        /// point, so the throw does not start beyond a wall. Owner must be set.
        /// </summary>
        public void Launch(Vector2 angle)
        {
            _body.friction = 0.1f;
            _body.Elapsed = 0;
            _body.Velocity = angle * 25;
            Used = true;
            Alive = true;
            IsCooking = false;
            Segment s;
            s.P1 = Owner.RShoulder.WorldPosition;
            s.P2 = _body.Position + _body.Velocity;
            float shortestFraction = 0;
            Vector2 normal;
            var polyie = GlobalShare.CollisionEngine.RaycastOne(s, out shortestFraction, out normal, Owner.UpperBodyHitbox, CollisionCatagory.Ground);
            if (polyie != null)
            {
                _body.Velocity = Vector2.Zero;
                // A fraction of 0.25 places the grenade a quarter of the way from the shoulder to
                // the segment end.
                _body.Position = (1 - shortestFraction) * s.P1 + shortestFraction * s.P2;
            }
        }

        private bool GroundHit(Polygon p)
        {
            // Interactive polygons count only if the Y span of their first two world vertices
            // passes CheckRange(-10, 10) and the first vertex lies at a larger Y than the owner's
            // crosshair. For example, vertices at Y 300 and 305 give 5, and with the crosshair at
            // 250 the result is true.
            if ((p.Type & CollisionCatagory.Interactive) != 0)
            {
                Transform t;
                p._body.GetTransform(out t);

                Vector2 wor1 = MathUtils.Mul(ref t, p.Vertices[0]);
                Vector2 wor2 = MathUtils.Mul(ref t, p.Vertices[1]);

                float dist = 0;

                if (wor1.Y > wor2.Y)
                {
                    dist = wor1.Y - wor2.Y;
                }
                else if (wor2.Y > wor1.Y)
                {
                    dist = wor2.Y - wor1.Y;
                }

                if (dist.CheckRange(-10, 10))
                {
                    if (wor1.Y > Owner.CrossHairPositionWorld.Y)
                    {
                        return true;
                    }
                }
                return false;
            }
            // corpses
            if ((p.Type & CollisionCatagory.Player) != 0)
            {
                var soldier = p._body.Tag as Soldier;

                if (soldier != null)
                {
                    // Passes through the owner and, outside deathmatch, the owner's teammates.
                    // Other soldiers fall through to the checks below.
                    if (soldier == Owner || (GlobalShare.world.GameType != GameType.Deathmatch && soldier.PlayerData.Team == Owner.PlayerData.Team))
                        return false;
                }
            }
            if (IsCooking)
            {
                return true;
            }
            // Impact sound and particles play only on a fresh contact after more than 0.1 of
            // elapsedAudio. Materials other than these four return false.
            bool playCue = !_body.wasColiding && _body.elapsedAudio > 0.1f;
            if (p._body.Material == Material.Concrete)
            {
                if (playCue)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Concrete, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.ConcreteSparkLarge, Position);
                }
                return true;
            }
            else if (p._body.Material == Material.Wood)
            {
                if (playCue)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Wood, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.WoodSparkLarge, Position);
                }
                return true;
            }
            else if (p._body.Material == Material.Earth)
            {
                if (playCue)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Earth, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Dirt, Position);
                }
                return true;
            }
            else if (p._body.Material == Material.Metal)
            {
                if (playCue)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Metal, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.MetalSparkLarge, Position);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Outside deathmatch, active teammates other than the owner are skipped. The ray starts 15
        /// units from the grenade, at the negated angle between the two positions. Damage applies
        /// only if the first polygon hit is p itself.
        /// </summary>
        private bool Collisions(Polygon p)
        {
            // A grenade that explodes while still held deals 100 to its own owner when the query
            // hands in the owner's polygon; every other soldier takes the blast as usual. It
            // returns true, unlike every other path here.
            if (IsCooking && p._body.Tag == Owner)
            {
                Owner.Damage(Owner, DamageType.Grenade, 100);
                return true;
            }
            if (GlobalShare.world.GameType != GameType.Deathmatch)
            {
                var soldier = p._body.Tag as Soldier;
                if (soldier != null)
                {
                    if (soldier.Active)
                    {
                        if (soldier != Owner && soldier.PlayerData != null && soldier.PlayerData.Team == Owner.PlayerData.Team)
                        {
                            return false;
                        }
                    }
                }
            }

            Segment s;
            float angle = Utility.AngleBetweenVectors(Position, p._body.Position);
            Vector2 mod = Utility.GetVectorFromDistanceAndAngle(Position, 15, -angle);
            s.P1 = mod;
            s.P2 = p._body.Position;
            float shortestFraction = 0;
            Vector2 normal;
            var polyie = GlobalShare.CollisionEngine.RaycastOne(s, out shortestFraction, out normal, _body.Hitbox, CollisionCatagory.Ground | CollisionCatagory.Player);
            // polyie is the corpse or the current soldier, no blocks! & its the polygon beyng iterated 
            if (polyie != null && polyie == p)
            {
                var soldier = p._body.Tag as Soldier; // p is the one that got his life taken
                if (soldier != null)
                {
                    if (soldier.IsInvincible)
                        return false;
                    float dist = Vector2.Distance(soldier.Position, Position);

                    // Damage falls linearly from 200 at the centre to 0 at 400 units. At 100 units
                    // it is (300/400)·200 = 150, and at 400 or more nothing is applied.
                    float damage = ((400 - dist) / 400) * 200;
                    if (damage > 0)
                    {
                        GlobalShare.Layers.AddBlood(soldier.Position, soldier.Velocity);
                        GlobalShare.Layers.AddBlood(soldier.Position, soldier.Velocity);
                        soldier.Damage(Owner, DamageType.Grenade, damage);
                        if (soldier.Visible)
                        {
                            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, soldier.Position);
                            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, soldier.Position);
                            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, soldier.Position);
                            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, soldier.Position);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Shared by all grenades: filled by Initialize and reset by Cook.
        /// </summary>
        public static List<Vector2> _aimnodes = new List<Vector2>(8);
        public static List<Vector2> _tmpNodes = new List<Vector2>(8);
    }
}
