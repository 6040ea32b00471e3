using System;
using System.Collections.Generic;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Collisions
{
    /// <summary>
    /// Collision categories. A polygon's Type is a set of these bits; rays and contacts accept a
    /// polygon when it shares a bit with their mask. Some members name a set of bits:
    /// a Wall is solid terrain that also blocks sideways, and a hitbox (Invulnerable) is shot
    /// like the Player body.
    /// </summary>
    [Flags]
    public enum CollisionCatagory
    {
        None = 0,
        Cat1 = 1 << 0,
        Cat2 = 1 << 1,
        Cat3 = 1 << 2,
        Cat4 = 1 << 3,
        Cat5 = 1 << 4,
        Cat6 = 1 << 5,
        Cat7 = 1 << 6,
        Cat8 = 1 << 7,
        Cat9 = 1 << 8,
        Cat10 = 1 << 9,
        Cat11 = 1 << 10,
        Cat12 = 1 << 11,
        Cat13 = 1 << 12,
        Ladder = 1 << 13,
        dynProp = 1 << 14,
        sensor = 1 << 15,
        Interactive = 1 << 16,
        Projectile = 1 << 17,

        /// <summary>Solid map geometry: blocks sight and catches falling flags.</summary>
        Terrain = Cat1,
        /// <summary>Soldier bodies, and the hitboxes bullets damage.</summary>
        Player = Cat3,
        Invulnerable = Player,
        /// <summary>What the soldiers' ground rays (literal 32) and bullets stop at.</summary>
        Ground = Cat6,
        /// <summary>Also the one-way-platform bit, so a soldier stands on a base.</summary>
        FlagBase = Cat7,
        Wall = Cat2 | Terrain | Ground,
        /// <summary>The mask of rays along a weapon: soldiers and solid ground.</summary>
        Bullet = Player | Ground,
    }

    /// <summary>
    /// Category constants for polygon checks.
    /// </summary>
    public static class PolygonChecker
    {
        /// <summary>
        /// The one-way-platform bit, added to the ground mask 32. A flag base carries it too.
        /// </summary>
        public const int Platform32 = (int)CollisionCatagory.Cat7;
    }

    /// <summary>
    /// Surface materials, for footsteps and impacts. Dirt and Earth are one surface.
    /// </summary>
    public enum Material
    {
        Concrete,
        Dirt,
        Earth = Dirt,
        Metal,
        MetalIndustrial,
        Wood,
        Glass,
        ElasticMetal,
    }

    /// <summary>
    /// An axis-aligned bounding box.
    /// </summary>
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        /// <summary>
        /// Makes this box the union of the two.
        /// </summary>
        public void Combine(ref AABB a, ref AABB b)
        {
            LowerBound = Vector2.Min(a.LowerBound, b.LowerBound);
            UpperBound = Vector2.Max(a.UpperBound, b.UpperBound);
        }

        public static bool Intersects(AABB a, AABB b)
        {
            return a.LowerBound.X <= b.UpperBound.X && b.LowerBound.X <= a.UpperBound.X &&
                   a.LowerBound.Y <= b.UpperBound.Y && b.LowerBound.Y <= a.UpperBound.Y;
        }

        public void Draw(PrimitiveBatch pb, Color color)
        {
            pb.Begin(PrimitiveType.LineList);
            Vector2 a = LowerBound, b = new Vector2(UpperBound.X, LowerBound.Y), c = UpperBound,
                d = new Vector2(LowerBound.X, UpperBound.Y);
            pb.AddVertex(a, color); pb.AddVertex(b, color);
            pb.AddVertex(b, color); pb.AddVertex(c, color);
            pb.AddVertex(c, color); pb.AddVertex(d, color);
            pb.AddVertex(d, color); pb.AddVertex(a, color);
            pb.End();
        }
    }

    /// <summary>
    /// A ray from P1 (lambda 0) to P2 (lambda 1).
    /// </summary>
    public struct Segment
    {
        public Vector2 P1;
        public Vector2 P2;
    }

    public enum SegmentCollide
    {
        MissCollide,
        HitCollide,
        StartInsideCollide,
    }

    /// <summary>
    /// The result of a ray test against one polygon.
    /// </summary>
    public struct RayCastWrap
    {
        public static readonly RayCastWrap Empty = new RayCastWrap();
        public float Lambda;
        public Vector2 Normal;
        public Polygon poly;
    }

    /// <summary>
    /// The sort key of a polygon for a ray: the hit fraction, or a negative value to reject it.
    /// </summary>
    public delegate float SortKeyFunc(Polygon data, ref Segment ray);

    /// <summary>
    /// Called for each polygon a query finds; false skips it.
    /// </summary>
    public delegate bool QueryMethod(Polygon polygon);

    /// <summary>
    /// One side of a contact, kept in the contact list of the body that reacts to it.
    /// </summary>
    public class ContactEdge
    {
        public Body Other;
        public Polygon Poly;
        public Contact contact;
        public LinkedListNode<ContactEdge> LinkedListNode;

        public ContactEdge()
        {
            LinkedListNode = new LinkedListNode<ContactEdge>(this);
        }
    }

    [Flags]
    public enum ContactFlag
    {
        SensorFlag = 1,
        DisabledFlag = 2,
        TouchingFlag = 4,
        ContinuousFlag = 8,
        FilterFlag = 16,
    }
}
