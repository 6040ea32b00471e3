/*
 * Runs particle effects from settings. Each emitter spawns particles at a steady rate into a
 * linked list, ages and moves them each frame, and returns dead ones to its own node cache for
 * reuse. Initialize must load the texture before Draw. Reset arms the delay and duration before
 * Update starts emitting. An emitter can own a sub-system that spawns from the positions of its
 * live particles; the parent resets, stops, updates and draws the sub-system along with itself.
 * Particle holds per-instance motion state, ParticleCache pools list nodes, and
 * BatchRemovalCollection defers removals from a list until they are applied.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Discord.Particles
{
    /// <summary>
    /// Effect kinds; each name is also the file Content/particles/&lt;name&gt;.xml.
    /// </summary>
    public enum ParticleEffectType
    {
        Blood,
        Blood_Large,
        ConcreteSparkLarge,
        Dirt,
        ExplosionScreenWidth,
        GlassShards,
        GrenadeExplosion,
        Jump_Dust,
        MetalSparkLarge,
        MuzzleFlash,
        RifleShot,
        Run_Concrete,
        Run_Dirt,
        ScoreParticle,
        Spawn_Effect,
        VFX_Pickup,
        WoodSparkLarge,
    }

    /// <summary>
    /// Something an effect can follow.
    /// </summary>
    public interface IParticleMasterPosition
    {
        Vector2 ParticlePosition { get; }
    }

    /// <summary>
    /// One emitter of an effect. After InitialDelay it emits ParticlesPerSecond for Duration
    /// seconds, keeping at most ParticleCount particles alive; each particle takes its lifetime,
    /// speed, acceleration, scale, opacity, release angle (degrees) and distance, and spin at
    /// random between the minimum and maximum, and scales and fades by the two curves over its
    /// life. A sub-system releases one of its own particles from each live particle every
    /// releaseRate seconds.
    /// </summary>
    public class ParticleSystem
    {
        /// <summary>
        /// Live particles in emission order; nodes move between this list and _cache, so each node
        /// is in at most one of them at a time.
        /// </summary>
        LinkedList<Particle> _particles = new LinkedList<Particle>();
        ParticleCache _cache = new ParticleCache();
        Texture2D _texture;
        Rectangle _sourceRect;
        Vector2 _origin;
        /// <summary>
        /// Seconds left before emission starts, loaded from InitialDelay by Reset.
        /// </summary>
        float _delay;
        /// <summary>
        /// Fractional particles owed between frames, so that low rates still emit; Update spends it
        /// one whole particle at a time.
        /// </summary>
        float _emitCarry;

        public string Name;
        public Vector2 Position;
        /// <summary>
        /// Cap on live particles; Emit ignores requests at this count, which also limits how many
        /// particles a sub-system holds.
        /// </summary>
        public int ParticleCount = 100;
        public Vector4 Color = Vector4.One;
        public Vector4 EndColor = Vector4.One;
        public bool TweenColor;
        public string TextureName;
        public TextureDefinition TextureDefinition;
        public BlendState BlendMode = BlendState.AlphaBlend;
        public float Duration;
        public float InitialDelay;
        public float ParticlesPerSecond;
        public float DurationMinimum, DurationMaximum;
        public float VelocityMinimum, VelocityMaximum;
        public float AccelerationMinimum, AccelerationMaximum;
        public float ScaleMinimum = 1, ScaleMaximum = 1;
        public float OpacityMinimum = 1, OpacityMaximum = 1;
        public float ReleaseAngleMinimum, ReleaseAngleMaximum;
        public float ReleaseDistanceMinimum, ReleaseDistanceMaximum;
        public float AngularVelocityMin, AngularVelocityMax;
        public float Gravity;
        public float WindResistance;
        public Curve SizeOverLiftCurve;
        public Curve OpacityCurve;
        public bool HasSubSystem;
        public ParticleSystem SubSystem;

        public bool Active { get; set; }
        /// <summary>
        /// Seconds of emission left; once it reaches zero the emitter stops spawning, but existing
        /// particles keep moving until they die.
        /// </summary>
        public float TimeRemaining { get; set; }

        /// <summary>
        /// Copies every setting and shares texture, definition and blend state, but gives the copy
        /// its own empty particle list and cache so copies never share particles. Curves are cloned
        /// only when asked; otherwise both emitters point to the same Curve objects. The sub-system
        /// is cloned recursively with the same flag.
        /// </summary>
        public ParticleSystem Clone(bool curves)
        {
            var ps = (ParticleSystem)MemberwiseClone();
            ps._particles = new LinkedList<Particle>();
            ps._cache = new ParticleCache();
            if (curves)
            {
                ps.SizeOverLiftCurve = SizeOverLiftCurve?.Clone();
                ps.OpacityCurve = OpacityCurve?.Clone();
            }
            ps.SubSystem = SubSystem?.Clone(curves);
            return ps;
        }

        /// <summary>
        /// Loads the sheet "particles/&lt;TextureName&gt;" and takes the definition's region of it,
        /// or the whole sheet.
        /// </summary>
        public void Initialize(ContentManager content)
        {
            _texture = content.Load<Texture2D>("particles/" + TextureName);
            _sourceRect = TextureDefinition != null ? TextureDefinition.SrcRect : _texture.Bounds;
            // Rotation and scaling pivot about the centre of the source region.
            _origin = new Vector2(_sourceRect.Width / 2f, _sourceRect.Height / 2f);
            // The sub-system is loaded only when HasSubSystem is set.
            if (HasSubSystem && SubSystem != null)
                SubSystem.Initialize(content);
        }

        /// <summary>
        /// Rearms the emitter and its sub-system from InitialDelay and Duration. With clear set,
        /// live particles go back to the cache first; otherwise they carry on alongside the new
        /// ones.
        /// </summary>
        public void Reset(bool clear)
        {
            if (clear)
                Clear();
            _delay = InitialDelay;
            _emitCarry = 0;
            TimeRemaining = Duration;
            Active = true;
            if (SubSystem != null)
                SubSystem.Reset(clear);
        }

        /// <summary>
        /// Ends emission by zeroing the remaining time and delay. Without immediately, live
        /// particles finish their lifetimes and Update reports inactive once the list empties. With
        /// it, they are dropped at once and Active is cleared now.
        /// </summary>
        public void Stop(bool immediately)
        {
            TimeRemaining = 0;
            _delay = 0;
            if (immediately)
            {
                Clear();
                Active = false;
            }
            if (SubSystem != null)
                SubSystem.Stop(immediately);
        }

        /// <summary>
        /// Moves every live node back to the cache. Each node is detached before Insert because a
        /// LinkedListNode cannot be added to a list while it still belongs to another.
        /// </summary>
        void Clear()
        {
            while (_particles.First != null)
            {
                var node = _particles.First;
                _particles.RemoveFirst();
                _cache.Insert(node);
            }
        }

        /// <summary>
        /// Emits and moves the particles; returns whether anything is still running.
        /// </summary>
        public bool Update(float elapsed, bool visible)
        {
            // During the initial delay nothing is emitted or moved and the emitter counts as
            // active; time left over when the delay crosses zero is not carried into emission.
            if (_delay > 0)
            {
                _delay -= elapsed;
                return Active = true;
            }

            if (TimeRemaining > 0)
            {
                TimeRemaining -= elapsed;
                // Example: at 30 per second and 0.05 s per frame the carry rises by 1.5, so one
                // particle is emitted and 0.5 waits; the next frame reaches 2.0 and emits two.
                _emitCarry += ParticlesPerSecond * elapsed;
                while (_emitCarry >= 1)
                {
                    _emitCarry -= 1;
                    Emit(Position);
                }
            }

            var node = _particles.First;
            while (node != null)
            {
                // Next is read first because removing the node clears its links.
                var next = node.Next;
                Particle p = node.Value;
                p.TimeRemaining -= elapsed;
                if (p.TimeRemaining <= 0)
                {
                    _particles.Remove(node);
                    _cache.Insert(node);
                }
                else
                {
                    // Age runs from 0 at birth to 1 at death; for example, 0.25 s left of a 1 s
                    // life gives 0.75. It drives both curves and the colour blend.
                    float age = 1 - p.TimeRemaining / p.TotalTime;
                    p.Update(elapsed, Evaluate(SizeOverLiftCurve, age), Evaluate(OpacityCurve, age));
                    p.CurrentColor = new Color(TweenColor ? Vector4.Lerp(Color, EndColor, age) : Color);
                    if (SubSystem != null)
                    {
                        // Each particle spawns one sub-system particle every releaseRate seconds
                        // (0.25 by default). The timer restarts at zero, so leftover time is
                        // dropped.
                        p.SubReleaseTimer += elapsed;
                        if (p.SubReleaseTimer >= p.releaseRate)
                        {
                            p.SubReleaseTimer = 0;
                            SubSystem.Emit(p.Position);
                        }
                    }
                }
                node = next;
            }

            // The sub-system is updated after this loop, so particles it received this frame move
            // in the same step.
            bool subAlive = SubSystem != null && SubSystem.Update(elapsed, visible);
            // Stays active while emitting, while any particle lives, or while the sub-system still
            // runs.
            Active = TimeRemaining > 0 || _particles.Count > 0 || subAlive;
            return Active;
        }

        /// <summary>
        /// Curve keys stand at 0, 1, 2... in file order, so the age 0..1 spans them all.
        /// </summary>
        static float Evaluate(Curve curve, float age)
        {
            if (curve == null || curve.Keys.Count == 0)
                return 1;
            return curve.Evaluate(age * (curve.Keys.Count - 1));
        }

        /// <summary>
        /// Spawns one particle at origin, or nothing once the cap is reached. Velocity and
        /// acceleration share the release direction, and the sprite starts rotated to that angle.
        /// </summary>
        void Emit(Vector2 origin)
        {
            if (_particles.Count >= ParticleCount)
                return;
            var node = _cache.Fetch();
            Particle p = node.Value;
            float angle = MathHelper.ToRadians(Utility.RandomBetween(ReleaseAngleMinimum, ReleaseAngleMaximum));
            Vector2 direction = Utility.RadiansToVector2(angle);
            p.Position = origin + direction * Utility.RandomBetween(ReleaseDistanceMinimum, ReleaseDistanceMaximum);
            p.Velocity = direction * Utility.RandomBetween(VelocityMinimum, VelocityMaximum);
            p.Acceleration = direction * Utility.RandomBetween(AccelerationMinimum, AccelerationMaximum);
            p.Scale = Utility.RandomBetween(ScaleMinimum, ScaleMaximum);
            p.Opacity = Utility.RandomBetween(OpacityMinimum, OpacityMaximum);
            // The 0.001 s floor keeps TotalTime positive, so the age division in Update never
            // divides by zero.
            p.TotalTime = p.TimeRemaining = Math.Max(0.001f, Utility.RandomBetween(DurationMinimum, DurationMaximum));
            p.Rotation = angle;
            p.RotationSpeed = Utility.RandomBetween(AngularVelocityMin, AngularVelocityMax);
            p.Gravity = Gravity;
            p.WindResistence = WindResistance;
            p.SubReleaseTimer = 0;
            p.CurrentColor = new Color(Color);
            // Draw values start from the rolled scale and opacity, so a particle drawn before its
            // first update still shows correctly.
            p.DrawScale = p.Scale;
            p.DrawOpacity = p.Opacity;
            _particles.AddLast(node);
        }

        /// <summary>
        /// Draws the live particles into an open batch; returns how many were drawn.
        /// </summary>
        public int Draw(SpriteBatch sb)
        {
            // The returned count includes sub-system particles; colour is multiplied by each
            // particle's current drawn opacity.
            int drawn = 0;
            for (var node = _particles.First; node != null; node = node.Next)
            {
                Particle p = node.Value;
                sb.Draw(_texture, p.Position, _sourceRect, p.CurrentColor * p.DrawOpacity, p.Rotation, _origin,
                    p.DrawScale, SpriteEffects.None, 0);
                drawn++;
            }
            if (SubSystem != null)
                drawn += SubSystem.Draw(sb);
            return drawn;
        }
    }

    /// <summary>
    /// LinkedList whose removals can be queued while it is being iterated and applied afterwards.
    /// ApplyPendingRemovals removes the first match of each queued item, skips items not present,
    /// then empties the queue.
    /// </summary>
    public class BatchRemovalCollection<T> : LinkedList<T>
    {
        private readonly List<T> pendingRemovals;

        public BatchRemovalCollection()
        {
            this.pendingRemovals = new List<T>();
        }

        public void QueuePendingRemoval(T item)
        {
            this.pendingRemovals.Add(item);
        }

        public void ApplyPendingRemovals()
        {
            for (int i = 0; i < this.pendingRemovals.Count; i++)
            {
                base.Remove(this.pendingRemovals[i]);
            }

            this.pendingRemovals.Clear();
        }
    }

    /// <summary>
    /// State of one particle. ParticleSystem.Emit overwrites each field it relies on, so pooled
    /// instances are reused without a separate reset.
    /// </summary>
    public class Particle
    {
        public float releaseRate = 0.25f;
        public float Opacity = 1.0f;
        public float DrawOpacity = 1.0f;

        public float Scale = 1.0f;
        public float DrawScale = 1.0f;

        public Color CurrentColor = Color.White;

        public float TimeRemaining;
        public float TotalTime;

        public float SubReleaseTimer;

        public Vector2 Acceleration;


        public float Gravity = 0f;
        public float WindResistence = 0f;

        /// <summary>
        /// Speed limit shared by all particles: gravity stops adding once Velocity.Y reaches this
        /// value.
        /// </summary>
        static float GravityValue = 180;

        public Vector2 Position;

        public float Rotation;
        public float RotationSpeed;

        public Vector2 Velocity;

        /// <summary>
        /// Both factors multiply the rolled Scale and Opacity directly and are not scaled by
        /// elapsedTime; only motion and rotation use the elapsed time.
        /// </summary>
        public void Update(float elapsedTime, float scaleDeltaPerSecond, float opacityDeltaPerSecond)
        {
            this.Velocity.X += this.Acceleration.X * elapsedTime;
            this.Velocity.Y += this.Acceleration.Y * elapsedTime;

            // Wind resistance slows each axis toward zero on its own and clamps at zero rather
            // than reversing. For example, an X speed of 5 with resistance 200 over 0.05 s would
            // become -5, so it is set to 0.
            if (WindResistence > 0)
            {
                if (Velocity.X > 0)
                {
                    Velocity.X -= WindResistence * elapsedTime;

                    if (Velocity.X < 0)
                        Velocity.X = 0;
                }
                else if (Velocity.X < 0)
                {
                    Velocity.X += WindResistence * elapsedTime;
                    if (Velocity.X > 0)
                        Velocity.X = 0;
                }

                if (Velocity.Y > 0)
                {
                    Velocity.Y -= WindResistence * elapsedTime;

                    if (Velocity.Y < 0)
                        Velocity.Y = 0;
                }
                else if (Velocity.Y < 0)
                {
                    Velocity.Y += WindResistence * elapsedTime;
                    if (Velocity.Y > 0)
                        Velocity.Y = 0;
                }

            }

            // Gravity pulls along positive Y and is skipped once Velocity.Y reaches GravityValue,
            // so one step may overshoot that value slightly.
            if (Gravity > 0)
            {
                if (Velocity.Y < GravityValue)
                    Velocity.Y += Gravity * elapsedTime;
            }



            this.Position.X += this.Velocity.X * elapsedTime;
            this.Position.Y += this.Velocity.Y * elapsedTime;

            this.Rotation += this.RotationSpeed * elapsedTime;

            this.DrawScale = scaleDeltaPerSecond * Scale;
            this.DrawOpacity = opacityDeltaPerSecond * Opacity;

            // Negative curve values are floored to zero scale.
            if (this.DrawScale < 0) { this.DrawScale = 0; }
        }

    }

    /// <summary>
    /// LIFO pool of detached particle nodes. Fetch creates a fresh node when the pool is empty, so
    /// the pool never limits emission; the sized constructor fills it in advance.
    /// </summary>
    public class ParticleCache
    {
        private readonly Stack<LinkedListNode<Particle>> _stack;

        public ParticleCache()
        {
            this._stack = new Stack<LinkedListNode<Particle>>();
        }

        public ParticleCache(int size)
        {
            this._stack = new Stack<LinkedListNode<Particle>>(size);

            for (int i = 0; i < size; i++)
            {
                this._stack.Push(new LinkedListNode<Particle>(new Particle()));
            }

        }

        public int Count
        {
            get { return this._stack.Count; }
        }

        public void Clear()
        {
            this._stack.Clear();
        }

        public LinkedListNode<Particle> Fetch()
        {
            if (this._stack.Count > 0)
            {
                return this._stack.Pop();
            }
            return new LinkedListNode<Particle>(new Particle());
        }

        /// <summary>
        /// Callers must pass a node already removed from its list.
        /// </summary>
        public void Insert(LinkedListNode<Particle> item)
        {
            this._stack.Push(item);
        }



    }
}
