using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Discord.Particles
{
    public class BatchRemovalCollection<T> : LinkedList<T>
    {
        private readonly List<T> pendingRemovals;

        public BatchRemovalCollection()
        {
            this.pendingRemovals = new List<T>();
        }

        /// <summary>
        /// Queue here instead of removing while the list is being iterated; removals happen in
        /// ApplyPendingRemovals.
        /// </summary>
        public void QueuePendingRemoval(T item)
        {
            this.pendingRemovals.Add(item);
        }

        /// <summary>
        /// Each queued item removes only its first match in the list; queuing the same item twice
        /// removes two equal entries, and items not present are ignored.
        /// </summary>
        public void ApplyPendingRemovals()
        {
            for (int i = 0; i < this.pendingRemovals.Count; i++)
            {
                base.Remove(this.pendingRemovals[i]);
            }

            this.pendingRemovals.Clear();
        }
    }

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

        static float GravityValue = 180;

        public Vector2 Position;

        public float Rotation;
        public float RotationSpeed;

        public Vector2 Velocity;

        public void Update(float elapsedTime, float scaleDeltaPerSecond, float opacityDeltaPerSecond)
        {
            this.Velocity.X += this.Acceleration.X * elapsedTime;
            this.Velocity.Y += this.Acceleration.Y * elapsedTime;

            // Drag lowers each velocity axis toward zero by a fixed amount per second and clamps
            // at zero so it never flips direction.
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

            // Gravity only adds while downward speed is under 180, so it caps falls near that
            // speed; a single step may overshoot it.
            if (Gravity > 0)
            {
                if (Velocity.Y < GravityValue)
                    Velocity.Y += Gravity * elapsedTime;
            }



            this.Position.X += this.Velocity.X * elapsedTime;
            this.Position.Y += this.Velocity.Y * elapsedTime;

            this.Rotation += this.RotationSpeed * elapsedTime;

            // The arguments act as multipliers on the base Scale and Opacity, not as rates; e.g.
            // 0.5 and Scale 2 give DrawScale 1. Only scale is clamped at zero.
            this.DrawScale = scaleDeltaPerSecond * Scale;
            this.DrawOpacity = opacityDeltaPerSecond * Opacity;

            if (this.DrawScale < 0) { this.DrawScale = 0; }
        }

    }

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

        /// <summary>
        /// When the pool is empty a new node is made, so Fetch never returns null.
        /// </summary>
        public LinkedListNode<Particle> Fetch()
        {
            if (this._stack.Count > 0)
            {
                return this._stack.Pop();
            }
            return new LinkedListNode<Particle>(new Particle());
        }

        /// <summary>
        /// Returned nodes are reused as they are; the caller must detach them from their list first
        /// and reset particle fields.
        /// </summary>
        public void Insert(LinkedListNode<Particle> item)
        {
            this._stack.Push(item);
        }



    }
}
