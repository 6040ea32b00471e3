/*
 * Finds collisions between convex polygons in two ways. CollidePolygons tests every edge normal of
 * both polygons as a separating axis, picks the reference face with the larger separation, and
 * clips the nearest edge of the other polygon against that face. It stores up to two contact
 * points in the polygons' local space. GetSep later turns that manifold back into a world normal,
 * point and separation using the bodies' current transforms, so a manifold stays usable while the
 * bodies move. PolygonCollision instead projects both polygons on each edge normal. It reports
 * overlap now and after moving A by a velocity, along with a shortest push out.
 */
using System;
using Discord.Collisions.Common;
using Microsoft.Xna.Framework;

namespace Discord.Collisions
{
    /// <summary>
    /// The result of a separating-axis test with velocity: whether the polygons overlap now,
    /// whether they will overlap after moving by the velocity, and the shortest push that
    /// separates the first polygon from the second.
    /// </summary>
    public struct PolygonCollisionResult
    {
        public bool Intersect;
        public bool WillIntersect;
        public Vector2 MinimumTranslationVector;
    }

    /// <summary>
    /// Separating-axis collision between convex polygons whose vertices are body-local.
    /// </summary>
    public static class SAT
    {
        /// <summary>
        /// A contact point stored in the local space of the incident polygon.
        /// </summary>
        public struct ManifoldPoint
        {
            public Vector2 LocalPoint;
        }

        public enum ManifoldType
        {
            FaceA,
            FaceB,
        }

        /// <summary>
        /// Up to two contact points. For FaceA the normal and plane point are local to the first
        /// polygon and the points local to the second; FaceB the other way round.
        /// </summary>
        public class Manifold
        {
            /// <summary>
            /// Both slots are reused on every call; only the first PointCount entries are valid.
            /// </summary>
            public ManifoldPoint[] Points = new ManifoldPoint[2];
            public Vector2 LocalNormal;
            public Vector2 LocalPoint;
            public ManifoldType Type;
            public int PointCount;
        }

        struct ClipVertex
        {
            public Vector2 V;
        }

        /// <summary>
        /// Turns edge1's normal into world space and then into poly2's frame, and finds poly2's
        /// vertex lying deepest against that normal (the smallest dot product). The result is that
        /// vertex's signed world distance from edge1's line, using vertex edge1 as a point on the
        /// line; a positive value means a gap.
        /// </summary>
        static float EdgeSeparation(Polygon poly1, ref Transform xf1, int edge1, Polygon poly2, ref Transform xf2)
        {
            Vector2 normal1World = MathUtils.Mul(xf1.R, poly1.Normals[edge1]);
            Vector2 normal1 = MathUtils.MulT(xf2.R, normal1World);
            int index = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < poly2.Vertices.Count; ++i)
            {
                float dot = Vector2.Dot(poly2.Vertices[i], normal1);
                if (dot < minDot)
                {
                    minDot = dot;
                    index = i;
                }
            }
            Vector2 v1 = MathUtils.Mul(ref xf1, poly1.Vertices[edge1]);
            Vector2 v2 = MathUtils.Mul(ref xf2, poly2.Vertices[index]);
            return Vector2.Dot(v2 - v1, normal1World);
        }

        /// <summary>
        /// Keeps the largest separation over all of poly1's edges. A value above the combined
        /// radius proves the polygons are apart along that edge's normal.
        /// </summary>
        static float FindMaxSeparation(out int edge, Polygon poly1, ref Transform xf1, Polygon poly2, ref Transform xf2)
        {
            edge = 0;
            float max = float.MinValue;
            for (int i = 0; i < poly1.Vertices.Count; i++)
            {
                float s = EdgeSeparation(poly1, ref xf1, i, poly2, ref xf2);
                if (s > max)
                {
                    max = s;
                    edge = i;
                }
            }
            return max;
        }

        /// <summary>
        /// Picks poly2's edge whose normal points most directly against the reference normal (the
        /// smallest dot product) and returns both of its end points in world space.
        /// </summary>
        static void FindIncidentEdge(ClipVertex[] c, Polygon poly1, ref Transform xf1, int edge1, Polygon poly2, ref Transform xf2)
        {
            Vector2 normal1 = MathUtils.MulT(xf2.R, MathUtils.Mul(xf1.R, poly1.Normals[edge1]));
            int index = 0;
            float minDot = float.MaxValue;
            for (int i = 0; i < poly2.Normals.Count; ++i)
            {
                float dot = Vector2.Dot(normal1, poly2.Normals[i]);
                if (dot < minDot)
                {
                    minDot = dot;
                    index = i;
                }
            }
            // Wraps the index around to vertex 0; with 4 vertices, edge 3 runs from vertex 3 to
            // vertex 0.
            int i2 = index + 1 < poly2.Vertices.Count ? index + 1 : 0;
            c[0].V = MathUtils.Mul(ref xf2, poly2.Vertices[index]);
            c[1].V = MathUtils.Mul(ref xf2, poly2.Vertices[i2]);
        }

        /// <summary>
        /// Keeps the end points on the inner side of the line (dot with the normal no greater than
        /// the offset). When the ends lie on opposite sides, it adds the crossing point. With
        /// distances -1 and 3, interp is 0.25. The result is never more than two points.
        /// </summary>
        static int ClipSegmentToLine(ClipVertex[] vOut, ClipVertex[] vIn, Vector2 normal, float offset)
        {
            int numOut = 0;
            float distance0 = Vector2.Dot(normal, vIn[0].V) - offset;
            float distance1 = Vector2.Dot(normal, vIn[1].V) - offset;
            if (distance0 <= 0.0f) vOut[numOut++] = vIn[0];
            if (distance1 <= 0.0f) vOut[numOut++] = vIn[1];
            // The product is strictly negative only when the ends lie strictly on opposite sides.
            // An end lying exactly on the line is kept as is, and no crossing point is added for
            // it.
            if (distance0 * distance1 < 0.0f)
            {
                float interp = distance0 / (distance0 - distance1);
                vOut[numOut].V = vIn[0].V + interp * (vIn[1].V - vIn[0].V);
                ++numOut;
            }
            return numOut;
        }

        /// <summary>
        /// Fills the manifold with the contact points of two overlapping polygons; PointCount
        /// stays 0 when they are apart.
        /// </summary>
        public static void CollidePolygons(ref Manifold manifold, Polygon polyA, ref Transform xfA, Polygon polyB, ref Transform xfB)
        {
            // Cleared first, so every early return leaves a manifold with no points.
            manifold.PointCount = 0;
            float totalRadius = polyA.Radius + polyB.Radius;

            int edgeA;
            float separationA = FindMaxSeparation(out edgeA, polyA, ref xfA, polyB, ref xfB);
            // A separating edge on A ends the test with no contact, and B is then never checked.
            if (separationA > totalRadius)
                return;

            int edgeB;
            float separationB = FindMaxSeparation(out edgeB, polyB, ref xfB, polyA, ref xfA);
            if (separationB > totalRadius)
                return;

            Polygon poly1, poly2;
            Transform xf1, xf2;
            int edge1;
            const float relativeTol = 0.98f;
            const float absoluteTol = 0.001f;
            // B becomes the reference only if its separation beats A's by the margin. For example,
            // with separationA = -0.5, the threshold is -0.489, so separationB = -0.48 picks B but
            // -0.49 keeps A.
            if (separationB > relativeTol * separationA + absoluteTol)
            {
                poly1 = polyB; poly2 = polyA; xf1 = xfB; xf2 = xfA; edge1 = edgeB;
                manifold.Type = ManifoldType.FaceB;
            }
            else
            {
                poly1 = polyA; poly2 = polyB; xf1 = xfA; xf2 = xfB; edge1 = edgeA;
                manifold.Type = ManifoldType.FaceA;
            }

            var incidentEdge = new ClipVertex[2];
            FindIncidentEdge(incidentEdge, poly1, ref xf1, edge1, poly2, ref xf2);

            int count1 = poly1.Vertices.Count;
            Vector2 v11 = poly1.Vertices[edge1];
            // Wraps to vertex 0 when edge1 is the last edge.
            Vector2 v12 = poly1.Vertices[edge1 + 1 < count1 ? edge1 + 1 : 0];
            Vector2 localTangent = Vector2.Normalize(v12 - v11);
            // Cross(tangent, 1) is (t.Y, -t.X), the outward normal of the reference edge in the
            // reference polygon's local space.
            Vector2 localNormal = MathUtils.Cross(localTangent, 1.0f);
            // The midpoint of the reference edge serves as the face's plane point in local space.
            Vector2 planePoint = 0.5f * (v11 + v12);

            Vector2 tangent = MathUtils.Mul(xf1.R, localTangent);
            Vector2 normal = MathUtils.Cross(tangent, 1.0f);
            v11 = MathUtils.Mul(ref xf1, v11);
            v12 = MathUtils.Mul(ref xf1, v12);

            // The position of the reference face's line along its normal in world space.
            float frontOffset = Vector2.Dot(normal, v11);
            // These side planes sit at the two ends of the reference edge, each pushed outward by
            // the combined radius so that points just beyond the ends survive.
            float sideOffset1 = -Vector2.Dot(tangent, v11) + totalRadius;
            float sideOffset2 = Vector2.Dot(tangent, v12) + totalRadius;

            var clipPoints1 = new ClipVertex[2];
            var clipPoints2 = new ClipVertex[2];
            // If fewer than two points remain after clipping, the function returns with PointCount
            // still 0.
            if (ClipSegmentToLine(clipPoints1, incidentEdge, -tangent, sideOffset1) < 2)
                return;
            if (ClipSegmentToLine(clipPoints2, clipPoints1, tangent, sideOffset2) < 2)
                return;

            // The normal and plane point are kept local to the reference polygon; the Type set
            // above tells GetSep which polygon that is.
            manifold.LocalNormal = localNormal;
            manifold.LocalPoint = planePoint;
            int pointCount = 0;
            for (int i = 0; i < 2; ++i)
            {
                float separation = Vector2.Dot(normal, clipPoints2[i].V) - frontOffset;
                // Only points within the combined radius of the reference face become contacts, so
                // a manifold can hold 0, 1 or 2 points.
                if (separation <= totalRadius)
                {
                    // Stored local to the incident polygon's transform.
                    manifold.Points[pointCount].LocalPoint = MathUtils.MulT(ref xf2, clipPoints2[i].V);
                    ++pointCount;
                }
            }
            manifold.PointCount = pointCount;
        }

        /// <summary>
        /// The world normal (from a to b), point and separation (negative on overlap) of contact
        /// point i of a manifold built for bodies a and b.
        /// </summary>
        public static void GetSep(ref Manifold manifold, Body a, Body b, int i, out Vector2 normal, out Vector2 point, out float separation)
        {
            Transform xfA, xfB;
            // Uses the bodies' transforms at the time of this call, not the ones CollidePolygons
            // was given.
            a.GetTransform(out xfA);
            b.GetTransform(out xfB);
            // The skin is twice the setting's value; it does not read each polygon's own Radius.
            float radius = 2 * Settings.PolygonRadius;
            Vector2 planePoint, clipPoint;
            if (manifold.Type == ManifoldType.FaceA)
            {
                normal = MathUtils.Mul(xfA.R, manifold.LocalNormal);
                planePoint = MathUtils.Mul(ref xfA, manifold.LocalPoint);
                clipPoint = MathUtils.Mul(ref xfB, manifold.Points[i].LocalPoint);
            }
            else
            {
                normal = MathUtils.Mul(xfB.R, manifold.LocalNormal);
                planePoint = MathUtils.Mul(ref xfB, manifold.LocalPoint);
                clipPoint = MathUtils.Mul(ref xfA, manifold.Points[i].LocalPoint);
            }
            // The signed distance of the clip point from the reference face along the normal.
            float distance = Vector2.Dot(clipPoint - planePoint, normal);
            separation = distance - radius;
            // Places the point halfway between the clip point and its projection onto the face;
            // with a distance of -0.2, it moves 0.1 along the normal.
            point = clipPoint - distance * normal * 0.5f;
            // For FaceB the normal belongs to B's face, so it is negated to point from a to b.
            if (manifold.Type == ManifoldType.FaceB)
                normal = -normal;
        }

        /// <summary>
        /// Tests polygon a, moving by velocity, against b in world space.
        /// </summary>
        public static PolygonCollisionResult PolygonCollision(Polygon a, Polygon b, Vector2 velocity)
        {
            // Both flags start true, and any axis that shows a gap clears them.
            var result = new PolygonCollisionResult { Intersect = true, WillIntersect = true };
            Transform xfA, xfB;
            a.GetBody.GetTransform(out xfA);
            b.GetBody.GetTransform(out xfB);
            float minIntervalDistance = float.PositiveInfinity;
            Vector2 translationAxis = Vector2.Zero;
            // The vector from B's centre to A's centre in world space, used to orient the push
            // axis.
            Vector2 centreOffset = MathUtils.Mul(ref xfA, a.Center) - MathUtils.Mul(ref xfB, b.Center);
            int countA = a.Vertices.Count;
            // One index runs over A's edges and then B's; e is at least countA for B's edges.
            for (int e = 0; e < countA + b.Vertices.Count; e++)
            {
                Polygon p = e < countA ? a : b;
                int i = e < countA ? e : e - countA;
                // Each normal is rotated by the transform of the polygon that owns it.
                Vector2 axis = e < countA ? MathUtils.Mul(xfA.R, p.Normals[i]) : MathUtils.Mul(xfB.R, p.Normals[i]);

                float minA, maxA, minB, maxB;
                Project(axis, a, ref xfA, out minA, out maxA);
                Project(axis, b, ref xfB, out minB, out maxB);
                if (IntervalDistance(minA, maxA, minB, maxB) > 0)
                    result.Intersect = false;

                float velocityProjection = Vector2.Dot(axis, velocity);
                // Stretches A's interval in the direction of the motion. For example, with [2,4]
                // and a projection of -3, it becomes [-1,4].
                if (velocityProjection < 0)
                    minA += velocityProjection;
                else
                    maxA += velocityProjection;

                float intervalDistance = IntervalDistance(minA, maxA, minB, maxB);
                if (intervalDistance > 0)
                    result.WillIntersect = false;
                // Once both flags are false, no remaining axis can change the result.
                if (!result.Intersect && !result.WillIntersect)
                    break;

                // The depth of an overlap is the size of its negative distance; the smallest depth
                // over all axes becomes the push.
                intervalDistance = Math.Abs(intervalDistance);
                if (intervalDistance < minIntervalDistance)
                {
                    minIntervalDistance = intervalDistance;
                    // The axis is turned to point from B towards A, so moving A by the vector
                    // pushes it away from B.
                    translationAxis = Vector2.Dot(centreOffset, axis) < 0 ? -axis : axis;
                }
            }
            if (result.WillIntersect)
                result.MinimumTranslationVector = translationAxis * minIntervalDistance;
            return result;
        }

        static float IntervalDistance(float minA, float maxA, float minB, float maxB)
        {
            // A negative value means overlap and a positive value means a gap. A [0,2] and B [3,5]
            // give 1; A [0,4] and B [3,5] give -1.
            return minA < minB ? minB - maxA : minA - maxB;
        }

        static void Project(Vector2 axis, Polygon polygon, ref Transform xf, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 v in polygon.Vertices)
            {
                // Vertices are mapped to world space before projection, so both polygons are
                // compared in the same frame.
                float d = Vector2.Dot(axis, MathUtils.Mul(ref xf, v));
                if (d < min) min = d;
                if (d > max) max = d;
            }
        }
    }
}
