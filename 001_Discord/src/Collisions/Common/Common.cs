using System;
using Microsoft.Xna.Framework;

namespace Discord.Collisions.Common
{
    /// <summary>
    /// Collision constants.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The skin added around every polygon's bounding box and contact test.
        /// </summary>
        public static float PolygonRadius = 0.01f;
    }

    /// <summary>
    /// A 2x2 rotation matrix stored by columns.
    /// </summary>
    public struct Mat22
    {
        public Vector2 Col1;
        public Vector2 Col2;

        public void Set(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Col1 = new Vector2(c, s);
            Col2 = new Vector2(-s, c);
        }

        public float GetAngle()
        {
            return (float)Math.Atan2(Col1.Y, Col1.X);
        }
    }

    /// <summary>
    /// A position and a rotation: maps body-local points into the world.
    /// </summary>
    public struct Transform
    {
        public Vector2 Position;
        public Mat22 R;

        /// <summary>
        /// Moves the transform and keeps its rotation.
        /// </summary>
        public void Set(Vector2 position)
        {
            Position = position;
        }

        public void Set(Vector2 position, float angle)
        {
            Position = position;
            R.Set(angle);
        }
    }

    public static class MathUtils
    {
        public static Vector2 Mul(ref Transform t, Vector2 v)
        {
            return t.Position + Mul(t.R, v);
        }

        /// <summary>
        /// The inverse of Mul(ref Transform, Vector2): world to body-local.
        /// </summary>
        public static Vector2 MulT(ref Transform t, Vector2 v)
        {
            return MulT(t.R, v - t.Position);
        }

        public static Vector2 Mul(Mat22 a, Vector2 v)
        {
            return new Vector2(a.Col1.X * v.X + a.Col2.X * v.Y, a.Col1.Y * v.X + a.Col2.Y * v.Y);
        }

        /// <summary>
        /// Multiplies by the transpose, which undoes a rotation.
        /// </summary>
        public static Vector2 MulT(Mat22 a, Vector2 v)
        {
            return new Vector2(Vector2.Dot(v, a.Col1), Vector2.Dot(v, a.Col2));
        }

        /// <summary>
        /// (s * v.Y, -s * v.X): with s = 1, the outward normal of an edge of a polygon whose
        /// signed area is positive.
        /// </summary>
        public static Vector2 Cross(Vector2 v, float s)
        {
            return new Vector2(s * v.Y, -s * v.X);
        }

        public static void Cross(ref Vector2 a, ref Vector2 b, out float c)
        {
            c = a.X * b.Y - a.Y * b.X;
        }

        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        public static Vector2 Min(Vector2 a, Vector2 b)
        {
            return new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
        }

        public static Vector2 Max(Vector2 a, Vector2 b)
        {
            return new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }
    }
}
