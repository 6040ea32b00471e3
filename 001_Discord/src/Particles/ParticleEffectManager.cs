/*
 * Pools particle effects by type, takes spawn requests, and each frame turns them into running
 * effects that are culled, updated and sorted into four draw lists. SpawnEffect only records a
 * request in RequestCache. UpdatePre copies those requests into a snapshot, captures the camera
 * box, moves followed effects to their objects and clears the request list. Update then starts the
 * snapshot's spawns from the pools, walks the master list of effects and updates only those inside
 * the camera box. It then fills the normal, additive and background lists that the Draw methods
 * render. UpdatePre must run before Update each frame, since Update reads the snapshot and camera
 * box that UpdatePre sets.
 */
using System;
using System.Collections.Generic;
using Discord.Collisions;
using Discord.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Discord.Particles
{
    public class ParticleEffectManager : IDisposable
    {
        private Camera2DwCull Camera;
        private ContentManager contentManager;
        private AABB CameraBounding;
        private GameTime LastGameTime;

        /// <summary>
        /// Filled by SpawnEffect and emptied at the end of UpdatePre, after its contents are
        /// copied.
        /// </summary>
        private List<ParticleRequestCache> RequestCache = new List<ParticleRequestCache>();
        /// <summary>
        /// Snapshot of one frame's requests, read by Update. Every Update call replays all of it,
        /// so calling Update twice without an UpdatePre between would start those spawns twice.
        /// </summary>
        private List<ParticleRequestCache> ThreadSafeRequestCache = new List<ParticleRequestCache>();

        /// <summary>
        /// Pairs an effect with the object whose ParticlePosition UpdatePre copies into it, for as
        /// long as the effect stays active.
        /// </summary>
        private List<GameObjectGuidedParticles> FollowList = new List<GameObjectGuidedParticles>();
        /// <summary>
        /// Scratch list of FollowList indices, collected in ascending order and removed from the
        /// highest down so the lower indices stay valid.
        /// </summary>
        private List<int> RemoveGOGPList = new List<int>();

        private struct GameObjectGuidedParticles
        {
            public readonly ParticleEffect PSystem;
            public readonly IParticleMasterPosition PositionFollow;
            public GameObjectGuidedParticles(ParticleEffect ps, IParticleMasterPosition ipm)
            {
                PSystem = ps;
                PositionFollow = ipm;
            }

        }

        /// <summary>
        /// Draw and DrawBack both reset and fill ParticlesDrawn, so after both run it holds only
        /// the later call's count; the additive counter works the same way.
        /// </summary>
        public int ParticlesDrawn = 0;
        public int ParticlesDrawnAdditive = 0;


        /// <summary>
        /// Master list of every effect that Update steps. Finished effects are queued while the
        /// list is walked and are only removed after the walk ends.
        /// </summary>
        private readonly BatchRemovalCollection<ParticleEffect> _activeParticleEffectsALL = new BatchRemovalCollection<ParticleEffect>();
        /// <summary>
        /// The four draw lists are cleared and rebuilt by each Update from the visible, active
        /// effects.
        /// </summary>
        private readonly List<ParticleEffect> _activeParticleEffectsNormal = new List<ParticleEffect>();
        private readonly List<ParticleEffect> _activeParticleEffectsAdditive = new List<ParticleEffect>();
        private readonly List<ParticleEffect> _activeParticleEffectsNormalBack = new List<ParticleEffect>();
        private readonly List<ParticleEffect> _activeParticleEffectsAdditiveBack = new List<ParticleEffect>();


        /// <summary>
        /// Pool per effect type. Index 0 is the loaded template, and RegisterParticleEffect always
        /// adds it, so every pool has at least one entry to clone from.
        /// </summary>
        private readonly Dictionary<ParticleEffectType, List<ParticleEffect>> particleEffectCache = new Dictionary<ParticleEffectType, List<ParticleEffect>>();

        public ParticleEffectManager(ContentManager contentManager, Camera2DwCull camera)
        {
            if (contentManager == null)
            {
                throw new ArgumentNullException("contentManager");
            }

            this.contentManager = contentManager;
            this.Camera = camera;
        }



        /// <summary>
        /// Marks each effect constant, puts it in the master list and prewarms its systems so they
        /// appear mid-cycle rather than empty.
        /// </summary>
        public void LoadConstants(List<ParticleEffect> particles)
        {
            foreach (ParticleEffect pe in particles)
            {
                pe.Constant = true;
                _activeParticleEffectsALL.AddLast(new LinkedListNode<ParticleEffect>(pe));
                pe.Active = true;

                foreach (var p in pe.ParticleSystems)
                {
                    float time = 0f;
                    // Steps each system in 0.067 s increments until half its duration has passed.
                    // For Duration 2, time goes 0, 0.067, … and stops after 15 steps at 1.005.
                    while (time < p.Duration / 2f)
                    {
                        p.Update(.067f,true);
                        time += .067f;
                    }
                }
            }
        }

        public void UpdatePre()
        {
            ThreadSafeRequestCache.Clear();
            // Captured once per frame so that Update's culling and StartSpawnEffect's visibility
            // test use the same box.
            CameraBounding = Camera.BoundingBox;
            for (int a = 0; a < RequestCache.Count; a++)
            {
                ThreadSafeRequestCache.Add(RequestCache[a]);
            }


            for (int a = 0; a < FollowList.Count; a++)
            {
                GameObjectGuidedParticles gogp = FollowList[a];
                // An inactive effect loses its link here, so a finished follow effect is never
                // moved again.
                if (gogp.PSystem.Active)
                {
                    gogp.PSystem.Position = gogp.PositionFollow.ParticlePosition;
                }
                else
                {
                    RemoveGOGPList.Add(a);
                }
            }
            for (int a = RemoveGOGPList.Count - 1; a >= 0; a--)
            {
                FollowList.RemoveAt(RemoveGOGPList[a]);
            }
            RemoveGOGPList.Clear();

            // Cleared only after copying, so each request reaches the snapshot exactly once.
            RequestCache.Clear();
        }


        public void Update(float elapsedTime)
        {
            // Spawns run before the lists are rebuilt, so a new effect is classified, updated and
            // drawn in the same frame it starts.
            for (int a = 0; a < ThreadSafeRequestCache.Count; a++)
                StartSpawnEffect(ThreadSafeRequestCache[a].EffectType, ThreadSafeRequestCache[a].Position, ThreadSafeRequestCache[a].FollowObject);

            _activeParticleEffectsNormal.Clear();
            _activeParticleEffectsAdditive.Clear();
            _activeParticleEffectsAdditiveBack.Clear();
            _activeParticleEffectsNormalBack.Clear();


            // Only effects that intersect the camera are updated or listed. Off-screen effects
            // keep their state, stay in the master list and are not removed until they are next on
            // screen and finish.
            for (LinkedListNode<ParticleEffect> prev = _activeParticleEffectsALL.First; prev != null; prev = prev.Next)

            {
                if (AABB.Intersects(prev.Value.BoundingBox, CameraBounding))
                {
                    prev.Value.IsVisible = true;
                    if (prev.Value.Active)
                    {
                        // An effect with both normal and additive parts is added to two lists and
                        // drawn in both passes.
                        if (prev.Value.HasNormal)
                        {
                            if (prev.Value.Background)
                            {
                                _activeParticleEffectsNormalBack.Add(prev.Value);
                            }
                            else
                            {
                                _activeParticleEffectsNormal.Add(prev.Value);
                            }
                        }
                        if (prev.Value.HasAdditive)
                        {
                            if (prev.Value.Background)
                            {
                                _activeParticleEffectsAdditiveBack.Add(prev.Value);
                            }
                            else
                            {
                                _activeParticleEffectsAdditive.Add(prev.Value);
                            }
                        }

                    }
                    else
                    {

                        prev.Value.IsVisible = false;

                    }

                    // Constant effects are never removed. When one stops or runs out of time,
                    // Reset(false) starts it again.
                    if (prev.Value.Constant)
                    {
                        prev.Value.IsVisible = true;

                        prev.Value.Update(elapsedTime);
                        if (!prev.Value.Active || !prev.Value.TimeRemains())
                        {

                            prev.Value.Reset(false);

                        }

                    }
                    else
                    {

                        prev.Value.Update(elapsedTime);
                        // Clearing IsinActiveList lets StartSpawnEffect add this instance to the
                        // master list again when the pool reuses it.
                        if (!prev.Value.Active)
                        {
                            prev.Value.IsVisible = false;
                            prev.Value.IsinActiveList = false;

                            _activeParticleEffectsALL.QueuePendingRemoval(prev.Value);
                        }

                    }
                }
            }
            // Removal waits until the walk ends, so the linked nodes being walked stay intact.
            if (_activeParticleEffectsALL.Count > 0) _activeParticleEffectsALL.ApplyPendingRemovals();
        }

        public virtual void DrawBack(SpriteBatch spriteBatch, float elapsed)
        {
            ParticlesDrawn = 0;
            for (int a = 0; a < _activeParticleEffectsNormalBack.Count; a++)
            {
                ParticlesDrawn += _activeParticleEffectsNormalBack[a].Draw(spriteBatch, elapsed);
            }
        }
        public void DrawAdditiveBack(SpriteBatch spriteBatch, float elapsed)
        {
            ParticlesDrawnAdditive = 0;
            for (int a = 0; a < _activeParticleEffectsAdditiveBack.Count; a++)
            {
                // The additive draw does not take the elapsed time that the normal draw uses.
                ParticlesDrawnAdditive += _activeParticleEffectsAdditiveBack[a].DrawAddative(spriteBatch);
            }
        }
        public virtual void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            ParticlesDrawn = 0;
            for (int a = 0; a < _activeParticleEffectsNormal.Count; a++)
            {
                ParticlesDrawn += _activeParticleEffectsNormal[a].Draw(spriteBatch, elapsed);
            }
        }
        public void DrawAdditive(SpriteBatch spriteBatch, float elapsed)
        {
            ParticlesDrawnAdditive = 0;
            for (int a = 0; a < _activeParticleEffectsAdditive.Count; a++)
            {
                ParticlesDrawnAdditive += _activeParticleEffectsAdditive[a].DrawAddative(spriteBatch);
            }
        }

        public void SpawnEffect(ParticleEffectType effectType, Vector2 position)
        {
            SpawnEffect(effectType, position, null);
        }
        /// <summary>
        /// Uses the object's current position for the first frame; UpdatePre keeps it in step after
        /// that.
        /// </summary>
        public void SpawnEffect(ParticleEffectType effectType, IParticleMasterPosition gameplayObject)
        {
            if (gameplayObject == null)
            {
                throw new ArgumentNullException("gameplayObject");
            }
            SpawnEffect(effectType, gameplayObject.ParticlePosition, gameplayObject);
        }

        /// <summary>
        /// Only queues the request; the effect starts in the Update after the next UpdatePre.
        /// </summary>
        public void SpawnEffect(ParticleEffectType effectType, Vector2 position, IParticleMasterPosition gameplayObject)
        {
            RequestCache.Add(new ParticleRequestCache(effectType, position, gameplayObject));
        }


        /// <summary>
        /// Returns the first pooled instance that is inactive or not visible. If there is none, it
        /// clones the template, initializes the clone and adds it to the pool; for example, a pool
        /// of 3 all active and on screen grows to 4. It returns null for an unregistered type.
        /// </summary>
        public ParticleEffect GetParticleEffect(ParticleEffectType effectType)
        {
            ParticleEffect particleEffect = null;
            if (particleEffectCache.ContainsKey(effectType))
            {
                List<ParticleEffect> particles = particleEffectCache[effectType];

                for (int i = 0; i < particles.Count; i++)
                {
                    // An active effect that is off screen counts as free, so it may be taken and
                    // restarted.
                    if (!particles[i].Active || !particles[i].IsVisible)
                    {
                        particleEffect = particles[i];
                        break;
                    }
                }

                if (particleEffect == null)
                {
                    particleEffect = particles[0].Clone(false);
                    particleEffect.Initialize(contentManager);
                    particles.Add(particleEffect);
                }
            }
            return particleEffect;
        }

        private void StartSpawnEffect(ParticleEffectType effectType, Vector2 position, IParticleMasterPosition gameplayObject)
        {
            ParticleEffect pe = GetParticleEffect(effectType);
            if (pe != null)
            {
                pe.Reset();
                pe.Active = true;

                // A reused instance may still be following its previous owner, so any old link is
                // removed before a new one is added.
                for (int a = FollowList.Count - 1; a >= 0; a--)
                {
                    if (FollowList[a].PSystem == pe)
                    {
                        FollowList.RemoveAt(a);
                    }
                }


                if (gameplayObject != null)
                {
                    FollowList.Add(new GameObjectGuidedParticles(pe, gameplayObject));

                }
                // A follow request starts at the position captured when the request was made, not
                // the object's present position.
                pe.Position = position;
                // An on-screen spawn is busy at once, so a second spawn this frame takes another
                // instance; an off-screen one stays free, as GetParticleEffect allows.
                pe.IsVisible = AABB.Intersects(pe.BoundingBox, CameraBounding);

                // Guards against inserting the same instance into the master list twice when it is
                // reused while still listed.
                if (!pe.IsinActiveList)
                {
                    pe.IsinActiveList = true;
                    _activeParticleEffectsALL.AddLast(pe);
                }

            }


        }

        /// <summary>
        /// Ignores a type that is already registered. With initialCount 3 the pool holds the
        /// template plus 2 clones, and with 0 or 1 it holds only the template; each is stopped so
        /// that it starts idle.
        /// </summary>
        public void RegisterParticleEffect(ParticleEffectType effectType, string filename, int initialCount)
        {
            if (!particleEffectCache.ContainsKey(effectType))
            {
                ParticleEffect initialParticleEffect = ParticleEffect.Load(filename);
                initialParticleEffect.Initialize(contentManager);
                initialParticleEffect.Stop(true);
                particleEffectCache.Add(effectType, new List<ParticleEffect>());
                particleEffectCache[effectType].Add(initialParticleEffect);
                for (int i = 1; i < initialCount; i++)
                {
                    ParticleEffect pe = initialParticleEffect.Clone(false);
                    pe.Initialize(contentManager);
                    pe.Stop(true);
                    particleEffectCache[effectType].Add(pe);
                }

            }
        }
        /// <summary>
        /// Drops the pool and takes its instances out of the front normal draw list only. Other
        /// lists and the master list keep them until the next Update rebuilds or removes them.
        /// </summary>
        public void UnregisterParticleEffect(ParticleEffectType effectType)
        {

            if (particleEffectCache.ContainsKey(effectType))
            {
                for (int a = 0; a < particleEffectCache[effectType].Count; a++)
                {
                    _activeParticleEffectsNormal.Remove(particleEffectCache[effectType][a]);
                }
                particleEffectCache.Remove(effectType);
            }
        }

        /// <summary>
        /// Empties only the four draw lists. The master list and pools are untouched, so the next
        /// Update refills the draw lists.
        /// </summary>
        public void Clear()
        {
            _activeParticleEffectsNormal.Clear();
            _activeParticleEffectsAdditive.Clear();

            _activeParticleEffectsAdditiveBack.Clear();
            _activeParticleEffectsNormalBack.Clear();

        }
        /// <summary>
        /// Reflects the lists as built by the last Update.
        /// </summary>
        public bool HasBackNormal
        {
            get { return _activeParticleEffectsNormalBack.Count > 0; }
        }

        public bool HasBackAdditive
        {
            get { return _activeParticleEffectsAdditiveBack.Count > 0; }
        }


        /// <summary>
        /// Only drops the content manager reference. Any later pool growth in GetParticleEffect
        /// would pass null to Initialize.
        /// </summary>
        public void Dispose()
        {
            contentManager = null;
        }
    }

    /// <summary>
    /// One queued spawn. FollowObject is null when the effect should stay where it was spawned.
    /// </summary>
    internal struct ParticleRequestCache
    {
        public ParticleEffectType EffectType;
        public Vector2 Position;
        public IParticleMasterPosition FollowObject;

        public ParticleRequestCache(ParticleEffectType type, Vector2 position, IParticleMasterPosition followObject)
        {
            this.EffectType = type;
            this.Position = position;
            this.FollowObject = followObject;
        }
    }
}
