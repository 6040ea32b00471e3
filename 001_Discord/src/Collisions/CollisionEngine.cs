/*
 * Runs collision detection for a list of bodies through a ContactManager that Initialize creates,
 * so Initialize must run before Update, any raycast or DestroyBody. Update has the broad phase
 * commit, which adds new contacts through the manager's PairAdded callback. It then prunes
 * contacts that no longer apply. Raycasts first store a category filter and an ignored polygon in
 * fields, then query the broad phase, which calls RaycastSortKey for each candidate. That method
 * keeps the hit on the polygon's LastRayTest so callers can read lambda and normal after the
 * query.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Discord.Debug;
using Discord.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace Discord.Collisions
{
	public class CollisionEngine : IDisposable
	{
		[Flags] public enum EngineFlags
		{
			NewPolygon = 1,
			Locked = 1 << 1,
		}

		private readonly Array _collisionTypes;
		/// <summary>
		/// Fixed ten-slot buffer that the broad-phase query fills. Raycast clears all ten slots
		/// first, so hits from an earlier cast never linger.
		/// </summary>
		public Polygon[] RayCastHits = new Polygon[10];
		/// <summary>
		/// Filled by the multi-hit RaycastOne with each hit polygon's LastRayTest, in the same
		/// order as RayCastHits.
		/// </summary>
		public RayCastWrap[] OutPolies = new RayCastWrap[10];
		public List<Body> Bodies;
		public ContactManager ContactManager;
		public EngineFlags Flags;
		public List<Body> LevelBodies;
		public Vector2 RayHitPoint;
		/// <summary>
		/// Ray filter state read by RaycastSortKey. Each RaycastOne overload sets it before
		/// querying, so it always belongs to the latest cast.
		/// </summary>
		private CollisionCatagory rayCatagory;
		private Polygon rayUserData;
		/// <summary>
		/// The delegate is built once in the constructor, so each raycast passes the same instance
		/// and does not allocate a new one.
		/// </summary>
		private readonly SortKeyFunc CachedSortKeyFunc;

		public CollisionEngine(EventTrace et) : this()
		{
		}

		public CollisionEngine()
		{
			Bodies = new List<Body>();
			// This static points at the most recently constructed engine.
			Body.CollisionEngine = this;
			CachedSortKeyFunc = RaycastSortKey;
		}

		public void AddCollidable(Body c)
		{
			Bodies.Add(c);
		}

		public void DrawPrimatives(PrimitiveBatch pb)
		{
			for (int i = 0; i < Bodies.Count; i++)
			{
				Bodies[i].DrawPrimatives(pb);
			}
		}

		public void Draw(SpriteBatch sb, SpriteFont font)
		{
			for (int i = 0; i < Bodies.Count; i++)
			{
				Bodies[i].Draw(sb, font);
			}
		}


		public void Update()
		{
			ContactManager.FindNewContacts();
			ContactManager.Collide();

		}


		/// <summary>
		/// Returns -1 to reject a polygon, or its hit lambda from TestSegment (with a maximum of 1)
		/// as the sort key. Rejected polygons are sleeping ones, the ignored userData polygon, and
		/// polygons with no category bit in common with the filter.
		/// </summary>
		private float RaycastSortKey(Polygon data, ref Segment Ray)
		{
			if (data.GetBody.IsSleeping) return -1;
			if (data == null) return -1;
			if (data == rayUserData) return -1;
			if ((data.Type & rayCatagory) == 0) return -1;

			var collide = SegmentCollide.MissCollide;
			collide = data.TestSegment(out var hitLambda, out var normal, Ray, 1);

			if (collide != SegmentCollide.HitCollide) return -1;

			// Caches the hit on the polygon so RaycastOne can read lambda and normal without
			// testing again.
			data.LastRayTest.Lambda = hitLambda;
			data.LastRayTest.Normal = normal;
			data.LastRayTest.poly = data;

			return hitLambda;
		}


		private int Raycast(Segment segment, int maxCount)
		{
			for (int i = 0; i < 10; i++)
				RayCastHits[i] = null;

			var count = ContactManager.BroadPhase.QuerySegment(segment, RayCastHits, maxCount, CachedSortKeyFunc);

			return count;
		}

		public Polygon RaycastOne(Segment segment, out float lambda, out Vector2 normal, Polygon userData, CollisionCatagory type)
		{
			rayUserData = userData;
			rayCatagory = type;

			lambda = 0;
			normal = Vector2.Zero;

			var count = Raycast(segment, 1);

			// With no hit, the caller gets null, lambda 0 and a zero normal.
			if (count == 0) return null;
			if (RayCastHits[0] == null) return null;

			Polygon poly = RayCastHits[0];
			lambda = poly.LastRayTest.Lambda;
			normal = poly.LastRayTest.Normal;

			return RayCastHits[0];
		}

		/// <summary>
		/// The nearest hit of any category.
		/// </summary>
		public Polygon RaycastOne(Segment segment, out float lambda, out Vector2 normal, Polygon userData)
		{
			// ~0 sets every category bit, so the filter passes any polygon whose Type is non-zero.
			// A polygon with Type 0 is still rejected.
			return RaycastOne(segment, out lambda, out normal, userData, (CollisionCatagory)~0);
		}

		/// <summary>
		/// Returns the hit count, with OutPolies[0..count) holding each hit's LastRayTest.
		/// </summary>
		public int RaycastOne(Segment segment, Polygon userData, CollisionCatagory type, int maxCount)
		{
			rayUserData = userData;
			rayCatagory = type;

			int count = Raycast(segment, maxCount);

			int j = 0;
			for (int i = 0; i < count; ++i)
			{
				if (RayCastHits[i] == null)
				{
					count--;
					break;
				}


				Polygon poly = RayCastHits[i];
				OutPolies[j] = poly.LastRayTest;
				j++;
			}


			return count;
		}


		/// <summary>
		/// Maps Left/Top to the lower bound and Right/Bottom to the upper bound. For example,
		/// Rectangle(0,0,800,600) gives lower (0,0) and upper (800,600).
		/// </summary>
		public void Initialize(Rectangle worldBounds)
		{
			AABB bounds = new AABB();
			bounds.LowerBound.X = worldBounds.Left;
			bounds.LowerBound.Y = worldBounds.Top;
			bounds.UpperBound.X = worldBounds.Right;
			bounds.UpperBound.Y = worldBounds.Bottom;
			Initialize(bounds);
		}

		public void Initialize(AABB worldBounds)
		{
			ContactManager = new ContactManager(worldBounds);
		}

		public void LoadLevel(List<Body> bodies)
		{
			// Copies the given list into a new one. It does not add the bodies to Bodies.
			LevelBodies = new List<Body>();
			LevelBodies.AddRange(bodies);
		}

		public void UnloadLevel()
		{
			// Iterates backwards so RemoveAt never shifts an index not yet visited.
			for (int i = Bodies.Count - 1; i >= 0; i--)
			{
				DestroyBody(Bodies[i]);
				Bodies.RemoveAt(i);
			}

			LevelBodies.Clear();
		}

		public void DestroyBody(Body b)
		{
			var ce = b.GetContactList().First;
			while (ce != null)
			{
				var ce0 = ce;
				// Next is taken before Destroy, because Destroy removes the current edge node from
				// this very list.
				ce = ce.Next;

				ContactManager.Destroy(ce0.Value.contact);
			}

			b.ContactList = null;

			for (int i = 0; i < b.Polygons.Count; i++)
			{
				// Each polygon removes its proxy from the broad phase before its slot is nulled.
				b.Polygons[i].Destroy(ContactManager.BroadPhase);
				b.Polygons[i] = null;
			}

			b.Polygons.Clear();
		}

		/// <summary>
		/// True only when every bit of ThisType is also set in CheckIn. ThisType 0110 with CheckIn
		/// 0111 gives true, but CheckIn 0100 gives false. ThisType 0 always gives true.
		/// </summary>
		public static bool CheckType(CollisionCatagory CheckIn, CollisionCatagory ThisType)
		{
			return (ThisType & CheckIn) == ThisType;
		}

		public void Dispose()
		{
			// The null checks let Dispose run before LoadLevel or Initialize.
			if (Bodies != null)
				Bodies.Clear();
			if (LevelBodies != null)
				LevelBodies.Clear();
			ContactManager?.Dispose();
		}
	}
}
