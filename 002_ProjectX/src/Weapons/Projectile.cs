/*
 * Implements a pooled bullet that moves by its velocity on each Update call and raycasts from its
 * old position to its new one to find hits. Initialize resets it for a new shot. Update ends it on
 * range, world bounds or a hit, damages soldiers, and returns whether it is still active.
 * PlayDeathEffects chooses blood or material-specific impact effects. Draw and DrawAdditive render
 * the tracer and glow after a short hidden period. Textures and a table of random tracer tints are
 * static and filled on first construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using Discord.Collisions;
using ProjectX.Audio;
using ProjectX.Gameplay.Soldier;
using Discord.Particles;

namespace ProjectX.Weapons
{
    public class Projectile : IPoolable, IAudioEmitter
    {
        public static Vector2 Origin;
        public static Texture2D Texture;
        public static Texture2D Effect;
        public static Rectangle srcRectT;
        public static Rectangle srcRectE;
        public static Vector2 EffectOrigin;
        public static Color EffectColor;
        public Soldier Owner;
        public Vector2 Velocity;

        private float _angle;
        public WeaponType weapon;
        private bool _invisible;
        private float _invisibleTicksCount;
        private const float InvisibleTicksTotal = 4;
        private Vector2 _oldPosition;
        private float _range;
        private Vector2 _spawnpoint2;

        public Vector2 Position { get; set; }
        public int Index { get;  set; }
        public bool Used { get;  set; }

        public bool IsActive;

        /// <summary>
        /// Loads the shared textures on first construction. Both origins sit at the right edge and
        /// half height of their source rectangles. The tint tables are filled while their first
        /// slot is still zero; the random ranges start at 120 and 180.
        /// </summary>
        public Projectile(ProjectileManager p)
        {
            if (Texture == null)
            {
                Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Tracer", out srcRectT, out Texture);
                Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Tracer_effect", out srcRectE, out Effect);
                Origin = new Vector2(srcRectT.Width, srcRectT.Height / 2);
                EffectOrigin = new Vector2(srcRectE.Width, srcRectE.Height / 2);
                EffectColor = Color.Orange * 0.2f;
            }

            if (randomBlues[0] == 0)
            {
                for (int i = 0; i < randomBlues.Length; i++)
                {
                    randomBlues[i] = Utility.RandomBetween(120, 255);
                    randomGreens[i] = Utility.RandomBetween(180, 255);
                }
            }
        }

        float ElapsedColorChange = 0;
        /// <summary>
        /// Velocity is added once per call and is not scaled by elapsed time, so it is in units per
        /// update. IsActive is set true and then worked out again on every call. Kill zeroes the
        /// velocity, so a killed projectile returns false on every later call.
        /// </summary>
        public bool Update(float elapsed)
        {
            Position += Velocity;
            IsActive = true;
            ElapsedColorChange += elapsed;
            // The tint index is static and each projectile's own timer advances it, so it steps
            // faster when more bullets are in flight.
            if (ElapsedColorChange > 0.2f)
            {
                ElapsedColorChange = 0;
                randI++;
                if (randI >= randomBlues.Length) randI = 0;
            }
            if (Velocity == Vector2.Zero)
            {
                Kill();
                return IsActive;
            }

            // The bullet stays hidden for its first four updates; Draw and DrawAdditive both check
            // this flag.
            if (_invisible)
            {
                _invisibleTicksCount++;
                if (_invisibleTicksCount >= InvisibleTicksTotal) _invisible = false;
            }

            if (Position != _oldPosition)
            {
                // Range is measured from the spawn point, one velocity step behind the position
                // given to Initialize.
                float distance = Vector2.Distance(Position, _spawnpoint2);
                if (distance >= _range)
                {
                    Kill();
                    return IsActive;
                }
                else if (Position.X < GlobalShare.WorldBounds.X || Position.X > GlobalShare.WorldBounds.Right || Position.Y < GlobalShare.WorldBounds.Y || Position.Y > GlobalShare.WorldBounds.Bottom)
                {
                    Kill();
                }
                // The segment covers this step's whole travel, so hits between the two positions
                // are found. The owner's upper-body hitbox is excluded from the cast.
                Segment s;
                s.P1 = _oldPosition;
                s.P2 = Position;

                _oldPosition = Position;
                float shortestFraction = 0;
                Vector2 normal;
                Polygon polyie = GlobalShare.CollisionEngine.RaycastOne(s, out shortestFraction, out normal, Owner.UpperBodyHitbox, CollisionCatagory.Player | CollisionCatagory.Interactive | CollisionCatagory.Ground);
                // Hit point along the step; a fraction of 0.5 gives the midpoint of the old and
                // new positions.
                Vector2 finalPos = (1 - shortestFraction) * s.P1 + shortestFraction * s.P2;

                bool kill = true;
                if (polyie != null)
                {
                    // Requires an exact type match. Teammates outside deathmatch, invincible
                    // soldiers and the owner leave kill false, so the bullet carries on.
                    if (polyie.Type == CollisionCatagory.Player)
                    {
                        Soldier p = polyie._body.Tag as Soldier;

                        if ((GlobalShare.world.GameType != GameType.Deathmatch && p.PlayerData.Team == Owner.PlayerData.Team) || p.IsInvincible)
                            kill = false;
                        if (p != Owner && kill)
                        {
                            PlayDeathEffects(finalPos, polyie._body);
                            GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Blood, finalPos + p.Velocity);
                            // Damage is 100 divided by the victim class's entry for this weapon.
                            // An entry of 4 gives 25, doubled to 50 on the head hitbox.
                            float damageTotal = 100f / p.ClassData.WeaponDamageDictionary[weapon];
                            if (polyie == p._headHitbox)
                            {
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Metal, this);
                                damageTotal *= 2;
                                GlobalShare.Layers.AddBlood(Position, Velocity);
                                GlobalShare.Layers.AddBlood(Position, Velocity);
                                GlobalShare.Layers.AddBlood(Position, Velocity);
                                if (Owner.IsLocal)
                                    Owner.PlayerData.MatchStats.ShotsHitHead++;
                            }
                            else
                            {
                                if (Owner.IsLocal)
                                    Owner.PlayerData.MatchStats.ShotsHitBody++;
                            }
                            p.Damage(Owner, DamageType.Bullet, damageTotal);
                        }
                        else if (p == Owner)
                        {
                            kill = false;
                        }
                    }
                    else
                    {
                        // Hits on anything that is not a soldier always stop the bullet after
                        // their impact effects.
                        PlayDeathEffects(finalPos, polyie._body);
                    }
                    if (kill)
                        Kill();
                }
            }
            return IsActive;
        }

        public void Initialize(Soldier owner, Vector2 position, Vector2 velocity, float range, WeaponType weapon)
        {
            Initialize(owner, position, velocity, range, weapon, 1);
        }

        /// <summary>
        /// The spawn point starts one velocity step back, so the first Update moves the bullet onto
        /// position and casts from behind it. Draw scales X by _sizeX, which is 0.5–5.1 times size,
        /// and Y by _size, which is 0.5–1.1 times size. The glow uses _size alone.
        /// </summary>
        public void Initialize(Soldier owner, Vector2 position, Vector2 velocity, float range, WeaponType weapon, float size)
        {
            Owner = owner;

            if (Owner.IsLocal)
                Owner.PlayerData.MatchStats.ShotsFired++;
            Velocity = velocity;
            _angle = Utility.Vector2ToRadians(velocity);
            _spawnpoint2 = position - velocity;
            _oldPosition = _spawnpoint2;
            Position = _spawnpoint2;
            IsActive = true;
            _range = range;
            this.weapon = weapon;
            _invisibleTicksCount = 0;
            _invisible = true;
            ColorIndex = randI;
            _intensity = Utility.RandomBetween(0.8f, 1);
            _size = Utility.RandomBetween(0.5f, 1.1f) * size;
            _sizeX = Utility.RandomBetween(0.5f, 5.1f) * size;
        }

        private static int[] randomBlues = new int[20];
        private static int[] randomGreens = new int[20];
        private static int randI;
        private int ColorIndex;

        public void ImmediateKill(Vector2 position, Body body)
        {
            PlayDeathEffects(position, body);
            Kill();
        }

        /// <summary>
        /// Only the body's first polygon decides the effect. Player bodies get blood. Any other
        /// body gets a bullet hole, plus sound and particles for the five materials listed.
        /// </summary>
        private void PlayDeathEffects(Vector2 Position, Body collidingBody)
        {
            if (collidingBody.Polygons[0].Type == CollisionCatagory.Player)
            {
                GlobalShare.Layers.AddBlood(Position, Velocity);
            }
            else
            {
                GlobalShare.Layers.AddBulletHole(Position, Velocity, collidingBody.Material);
                if (collidingBody.Material == Material.Concrete)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Concrete, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.ConcreteSparkLarge, Position);
                }
                else if (collidingBody.Material == Material.Wood)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Wood, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.WoodSparkLarge, Position);
                }
                else if (collidingBody.Material == Material.Earth)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Earth, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Dirt, Position);
                }
                else if (collidingBody.Material == Material.Metal)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Metal, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.MetalSparkLarge, Position);
                }
                else if (collidingBody.Material == Material.Glass)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.BulletHit_Glass, this);
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.GlassShards, Position);
                }
            }

        }

        public void Kill()
        {
            IsActive = false;
            Velocity = Vector2.Zero;
        }

        public void DrawAdditive(SpriteBatch sb)
        {
            // ALL DRAWING IS DONE BY THE GUNS
            if (!_invisible)
                sb.Draw(Effect, Position, srcRectE, Color.White * _intensity, _angle, EffectOrigin, _size, SpriteEffects.None, 1f);
        }

        float _size, _sizeX, _intensity;

        /// <summary>
        /// The tint is read from the shared index at draw time, so all visible tracers show the
        /// current tint.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            if (!_invisible)
            {
                var col = new Color(255, randomGreens[randI], randomBlues[randI]);
                sb.Draw(Texture, Position, srcRectT, col, _angle, Origin, new Vector2(_sizeX, _size), SpriteEffects.None, 1f);
            }
        }
    }

}
