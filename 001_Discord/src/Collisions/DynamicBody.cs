/*
 * Moves a prop with its own per-frame integration. Update applies drag and a fall increment to
 * Velocity, then resolves overlap with SAT against each polygon in the body's contact list. It
 * pushes the position out, reflects the velocity and builds torque. Alive mirrors Body.IsSleeping;
 * while sleeping, ContactManager.Collide destroys the body's contacts and PairAdded gives it none.
 * An optional callback set by Initialize can veto resolution against a polygon.
 */
using System.Collections.Generic;
using Discord.Collisions.Common;
using Microsoft.Xna.Framework;
using Discord.Lists;

namespace Discord.Collisions
{
	public class DynamicBody : IPoolable
	{
		public Body Body;
		public Polygon Hitbox;
		public float Rotation;
		public Vector2 Target;
		public float GroundResistence = 12;
		/// <summary>
		/// X is subtracted from the size of Velocity.X on each update. Y is the cap below which
		/// Velocity.Y gains 0.55: 11.8 becomes 12.35, after which it stops rising.
		/// </summary>
		public Vector2 Resistence = new Vector2(0.05f, 12f);
		public bool SATEnabled = true;
		public Vector2 Velocity;
		public float Elapsed = 0;
		public float friction = 0.1f;
		SAT.Manifold Manifold1 = new SAT.Manifold();
		public float torque = 0f;
		public bool wasColiding = false;
		private bool _alive;
		private Vector2 _position;
		private float _rotationSpeed;
		private event QueryMethod Collision;
		public float elapsedAudio = 1.0f;

		public DynamicBody(Body body, Polygon hitbox)
		{
			Position = Vector2.Zero;
			Target = Vector2.Zero;

			Body = body;
			Hitbox = hitbox;
			// This constructor makes the hitbox a sensor against walls; the list constructor makes
			// it a dynProp against walls.
			Hitbox.Type = CollisionCatagory.sensor;
			Hitbox.CollidesWith = CollisionCatagory.Wall;
			Alive = false;

			Position = body.Position;
		}

		public DynamicBody(List<Vector2> hvList)
		{
			Position = Vector2.Zero;
			Target = Vector2.Zero;

			Body = new Body();
			Hitbox = Body.SetPolygon(hvList);
			Hitbox.Type = CollisionCatagory.dynProp;
			Hitbox.CollidesWith = CollisionCatagory.Wall;
			Alive = false;
		}


		public bool Alive
		{
			get { return _alive; }
			set
			{
				_alive = value;

				// Sleeping also makes RaycastSortKey skip this body's polygons.
				if (!value) Body.IsSleeping = true;
				else Body.IsSleeping = false;
			}
		}

		public Vector2 Position
		{
			get { return _position; }
			set { _position = value; }
		}

		public int Index { get; set; }
		public bool Used { get; set; }

		public bool Update(float elapsed)
		{
			if (Alive)
			{
				Elapsed += elapsed;

				if (Velocity.X > 0) 
					Velocity.X -= Resistence.X;
				if (Velocity.X < 0) 
					Velocity.X += Resistence.X;

				elapsedAudio += elapsed;

				if (Velocity.Y < Resistence.Y)
				{
					Velocity.Y += 0.55f;
				}

				// Torque eases toward zero with a SmoothStep amount of 0.2 on each update.
				torque = MathHelper.SmoothStep(torque, 0, 0.2f);

				if (Body.GetContactList().Count == 0)
				{
					wasColiding = false;
				}

				for (var VARIABLE = Body.GetContactList().First;
					VARIABLE != null;
					VARIABLE = VARIABLE.Next)
				{
					Polygon polyB = VARIABLE.Value.Poly;

					Segment seg = new Segment();
					seg.P1 = _position - Velocity;
					seg.P2 = _position + Velocity;
					float t = 0f;
				
					Transform thisBody;
					Body.GetTransform(out thisBody);
					Transform polyA;
					polyB._body.GetTransform(out polyA);

					// Reset before each polygon so points from the previous contact are not
					// counted.
					Manifold1.PointCount = 0;
					SAT.CollidePolygons(ref Manifold1, Hitbox, ref thisBody, polyB, ref polyA);

					if (Manifold1.PointCount > 0)
					{
						if (Collision != null)
						{
							// A false return skips resolution against this polygon. A true return
							// restarts elapsedAudio and marks the collision. With no callback,
							// resolution runs but those two fields are untouched.
							if (!Collision(polyB))
							{
								continue;
							}

							elapsedAudio = 0f;
							wasColiding = true;
						}

						float sep = 0;

						Vector2 v, p;
						for (int i = 0; i < Manifold1.PointCount; i++)
						{
							SAT.GetSep(ref Manifold1, Body, polyB._body, i, out v, out p, out sep);
							Vector2 distance = Vector2.Subtract(Manifold1.Points[i].LocalPoint, Hitbox.Center);
							float angle = Utility.AngleBetweenVectors(_position, _position + Velocity);
						
							
							
							// Pushes the position out along the separation normal v by sep.
							_position += v * sep;
							
							distance.Normalize();
							// The velocity, scaled by 1/1.5, is reflected about v. Torque grows by
							// the cross of the normalized lever arm with v+pr, times elapsed.
							var pr = Vector2.Reflect(Velocity / 1.5f, v);
							Vector2 normal = new Vector2(0, v.X);

							float aux = Common.MathUtils.Cross(distance, v + pr);
							torque += aux * elapsed;
	
							Velocity = pr;


							// The vertical speed settles only against a static body, with a
							// vertical normal component and the angle passing CheckRange with 1
							// and 2. Values within ±0.5 snap to 0.
							if (Manifold1.LocalNormal.Y != 0)
							{
								if (Utility.CheckRange(angle, 1f, 2f) && polyB._body.IsStatic)
								{
									if (Velocity.Y < Resistence.Y)
									{
										Velocity.Y = MathHelper.SmoothStep(Velocity.Y, 0, 0.5f);
										if (Velocity.Y > -0.5f && Velocity.Y < 0.5f) Velocity.Y = 0;
									}
								}
							}

							if (Manifold1.LocalNormal.X != 0 && Manifold1.LocalNormal.Y != 0 && polyB._body.IsStatic)
							{
								Velocity.X = MathHelper.SmoothStep(Velocity.X, 0, 0.5f);
							}

							// Velocity.X ends as pr.X/1.2 eased 10% toward zero. For example, pr.X
							// 3 gives 2.5, then SmoothStep weight 0.028 gives about 2.43.
							Velocity.X = MathHelper.SmoothStep(pr.X/1.2f, 0, 0.1f);
						}
					}
	
					// Runs once per contact edge, snapping small horizontal speeds below 0.2 to
					// zero.
					if (Velocity.X < 0.2f && Velocity.X > -0.2f) Velocity.X = 0;
				}

				// The SmoothStep amount 0.01 gives a weight of about 0.0003, so this barely damps
				// the velocity.
				Velocity = Vector2.SmoothStep(Velocity, Vector2.Zero, 0.01f);

				// Only an exactly zero velocity puts the body to sleep and resets the timers and
				// torque.
				if (Velocity.X == 0 && Velocity.Y == 0)
				{
					Elapsed = 0;
					Alive = false;
					torque = 0;
					elapsedAudio = 1f;
				}
				else
				{
					_position += Velocity;
					Rotation += torque;

					// The body and its polygons are moved only while still moving, so a sleeping
					// body keeps its last pose.
					Body.PositionMove(_position, Rotation);
					Body.SyncPolygons();
				}
			}

			// Returns the pool's Used flag rather than whether anything moved.
			return Used;
		}

		public void Initialize(QueryMethod collision)
		{
			// Replaces any earlier callback.
			Collision = collision;
		}
	}
}
