/*
 * Polygon is a polygon collision shape whose vertices live in its body's local frame. It derives
 * edge normals, a vertex-average center, area and mass from those vertices. It builds world-space
 * bounding boxes for a broad phase and clips line segments against itself. The usual order is: set
 * Vertices, call BuildEdges (which also runs SetCenter), Create to register a proxy, then
 * Synchronize each step, and Destroy at the end. TestSegment also needs _body to be set.
 */
using System;
using System.Collections.Generic;
using Discord.Collisions.Common;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Collisions
{
    public class Polygon
    {
        /// <summary>
        /// Handle returned by the broad phase. PairManager.NullProxy marks an unregistered shape,
        /// and Synchronize and Destroy then do nothing.
        /// </summary>
        public ushort ProxyId;

        /// <summary>
        /// ComputeAabb pads each box by this copy, not by the public Radius field, so changing
        /// Radius later does not affect the bounds.
        /// </summary>
        private readonly float _radius;
        public Color Default;
        public Color TmpColor;

        public Vector2 Center;
        public Body _body;

        public float Radius = Settings.PolygonRadius;

        public AABB Aabb;

        /// <summary>
        /// Local-space corners in edge order; edge i runs from vertex i to vertex i+1, wrapping to
        /// 0. The winding decides which side the normals from BuildEdges face.
        /// </summary>
        private List<Vector2> _vertices = new List<Vector2>();
        private List<Vector2> _normals;

        public float Mass;
        public float InvMass;
        public float Area;

        public CollisionCatagory Type;
        public CollisionCatagory CollidesWith;

        public RayCastWrap LastRayTest = RayCastWrap.Empty;

        public Polygon()
        {
            Default = Utility.GetRandomColor();
            _radius = Settings.PolygonRadius;
        }

        public Body GetBody
        {
            get
            { return _body; }
        }

        public List<Vector2> Normals
        {
            get
            { return _normals; }
        }

        public List<Vector2> Vertices
        {
            get
            {
                return _vertices;
            }

            set
            {
                _vertices = value;
            }
        }

        /// <summary>
        /// Each vertex is transformed to world space, and a running component-wise min and max
        /// gives the box, which is then grown by _radius on every side. An empty list throws at
        /// _vertices[0]. Example: local (0,0) and (2,1), identity transform, radius 0.01 gives
        /// lower (-0.01,-0.01) and upper (2.01,1.01).
        /// </summary>
        public void ComputeAabb(out AABB aabb, ref Transform xf)
        {
            Vector2 lower = MathUtils.Mul(ref xf, _vertices[0]);
            Vector2 upper = lower;

            for (int i = 1; i < _vertices.Count; ++i)
            {
                Vector2 v = MathUtils.Mul(ref xf, _vertices[i]);
                lower = MathUtils.Min(lower, v);
                upper = MathUtils.Max(upper, v);
            }

            Vector2 r = new Vector2(_radius, _radius);
            aabb.LowerBound = lower - r;
            aabb.UpperBound = upper + r;
        }

        /// <summary>
        /// Rebuilds the normal list so that normal i belongs to edge i; TestSegment depends on that
        /// pairing. Run it again after replacing or reordering Vertices.
        /// </summary>
        public void BuildEdges()
        {
            _normals = new List<Vector2>();

            // build normals
            for (int i = 0; i < Vertices.Count; i++)
            {
                int j = i;
                // The last vertex pairs with vertex 0, which closes the polygon.
                int k = i + 1 < Vertices.Count ? i + 1 : 0;

                Vector2 edge = Vertices[k] - Vertices[j];
                Vector2 normal = MathUtils.Cross(edge, 1);
                normal.Normalize();

                _normals.Add(normal);
            }

            SetCenter();
        }

        /// <summary>
        /// Sweeping between two transforms gives a box that covers the whole motion between them,
        /// so pairs the shape passes through on the way are not lost.
        /// </summary>
        public void Synchronize(BroadPhase broadPhase, ref Transform transform1, ref Transform transform2)
        {
            if (ProxyId == PairManager.NullProxy)
            {
                return;
            }

            AABB aabb1;
            ComputeAabb(out aabb1, ref transform1);

            AABB aabb2;
            ComputeAabb(out aabb2, ref transform2);

            // The result is stored in the public Aabb field, which Create, Draw and DrawPrimatives
            // read later.
            Aabb.Combine(ref aabb1, ref aabb2);

            // The proxy is moved only when the broad phase accepts the box; otherwise the old box
            // is kept.
            if (broadPhase.InRange(ref Aabb))
                broadPhase.MoveProxy(ProxyId, ref Aabb);
        }

        public void SetCenter()
        {
            float totalX = 0;
            float totalY = 0;

            for (int i = 0; i < _vertices.Count; i++)
            {
                totalX += _vertices[i].X;
                totalY += _vertices[i].Y;
            }

            // Center is the plain average of the vertices, not the area centroid; the two differ
            // for uneven polygons.
            Center = new Vector2(totalX / _vertices.Count, totalY / _vertices.Count);

            Vector2 center = Vector2.Zero;
            float area = 0.0f;
            float I = 0.0f;

            const float k_inv3 = 1.0f / 3.0f;
            // Fans triangles (origin, v[i], v[i+1]) from the local origin. Each triangle's signed
            // area is half the cross product of its two edges, and the parts outside the polygon
            // cancel out. Example with the usual 2D cross product: unit square
            // (0,0),(1,0),(1,1),(0,1) gives 0 + 0.5 + 0.5 + 0 = 1.
            Vector2 pRef = Vector2.Zero;

            for (int i = 0; i < Vertices.Count; ++i)
            {
                // Triangle vertices.
                Vector2 p1 = pRef;
                Vector2 p2 = _vertices[i];
                Vector2 p3 = i + 1 < Vertices.Count ? _vertices[i + 1] : _vertices[0];

                Vector2 e1 = p2 - p1;
                Vector2 e2 = p3 - p1;

                float D;
                MathUtils.Cross(ref e1, ref e2, out D);

                float triangleArea = 0.5f * D;
                area += triangleArea;

                // Area weighted centroid
                center += triangleArea * k_inv3 * (p1 + p2 + p3);

                float px = p1.X, py = p1.Y;
                float ex1 = e1.X, ey1 = e1.Y;
                float ex2 = e2.X, ey2 = e2.Y;

                float intx2 = k_inv3 * (0.25f * (ex1 * ex1 + ex2 * ex1 + ex2 * ex2) + (px * ex1 + px * ex2)) + 0.5f * px * px;
                float inty2 = k_inv3 * (0.25f * (ey1 * ey1 + ey2 * ey1 + ey2 * ey2) + (py * ey1 + py * ey2)) + 0.5f * py * py;

                I += D * (intx2 + inty2);
            }

            Area = area;
            // Mass is set equal to the area, which means unit density; InvMass is not touched
            // here.
            Mass = area;
        }

        /// <summary>
        /// Draws each edge, including the closing one, as a red line pair at transform xf. It then
        /// draws the stored Aabb in purple, which reflects the last Synchronize rather than xf.
        /// </summary>
        public void DrawPrimatives(PrimitiveBatch pb, Transform xf)
        {
            pb.Begin(PrimitiveType.LineList);
            for (int i = 0; i < _vertices.Count; i++)
            {
                var next = i + 1;
                if (!(next < _vertices.Count)) next = 0;

                var v1 = MathUtils.Mul(ref xf, _vertices[i]);
                var v2 = MathUtils.Mul(ref xf, _vertices[next]);

                pb.AddVertex(v1, Color.Red);
                pb.AddVertex(v2, Color.Red);
            }

            pb.End();
            
            Aabb.Draw(pb, Color.Purple);
        }

        /// <summary>
        /// Moves the segment into the body's frame with the inverse transform so local vertices and
        /// normals can be used directly. On a hit, lambda is the fraction along P1 to P2 and normal
        /// is rotated back to world space.
        /// </summary>
        public SegmentCollide TestSegment(out float lambda, out Vector2 normal, Segment segment, float maxLambda)
        {
            lambda = 0;
            normal = Vector2.Zero;

            Transform xf;
            _body.GetTransform(out xf);

            float lower = 0.0f, upper = maxLambda;

            Vector2 p1 = MathUtils.MulT(xf.R, segment.P1 - xf.Position);
            Vector2 p2 = MathUtils.MulT(xf.R, segment.P2 - xf.Position);
            Vector2 d = p2 - p1;

            int index = -1;

            // A two-vertex polygon is a single edge. The segment's line is intersected with the
            // edge's line, and the hit point is then checked against the edge ends. maxLambda is
            // not applied on this path.
            if (Vertices.Count == 2)
            {
                Vector2 v1 = Vertices[0];
                Vector2 v2 = Vertices[1];
                Vector2 n = Normals[0];

                // q = p1 + t * d
                // dot(normal, q - v1) = 0
                // dot(normal, p1 - v1) + t * dot(normal, d) = 0
                float numerator = Vector2.Dot(n, v1 - p1);
                float denominator = Vector2.Dot(n, d);

                if (denominator == 0.0f)
                {
                    return SegmentCollide.MissCollide;
                }

                // Example: p1 (0,-1), p2 (0,1), edge (-1,0) to (1,0) with n (0,1): numerator 1,
                // denominator 2, t 0.5, q (0,0), s 0.5, so this is a hit at lambda 0.5.
                float t = numerator / denominator;
                if (t < 0.0f || 1.0f < t)
                {
                    return SegmentCollide.MissCollide;
                }

                // Vector from v1 to segment hit point
                Vector2 q = p1 + t * d;

                // Vector along segment
                Vector2 rr = v2 - v1;
                float rr2 = Vector2.Dot(rr, rr);
                if (rr2 == 0.0f)
                {
                    return SegmentCollide.MissCollide;
                }

                // Get distance from v1 in terms of rr
                float s = Vector2.Dot(q - v1, rr) / rr2;
                if (s < 0.0f || 1.0f < s)
                {
                    return SegmentCollide.MissCollide;
                }

                lambda = t;
                normal = n;

                return SegmentCollide.HitCollide;
            }

            // Half-space clipping: lower tracks the latest entry, upper the earliest exit
            // (starting at maxLambda), and index the edge of the latest entry.
            for (int i = 0; i < _vertices.Count; ++i)
            {
                float numerator = Vector2.Dot(_normals[i], _vertices[i] - p1);
                float denominator = Vector2.Dot(_normals[i], d);

                // A segment parallel to an edge misses only if p1 lies on the side that edge's
                // normal points to.
                if (denominator == 0.0f)
                {
                    if (numerator < 0.0f)
                        return SegmentCollide.MissCollide;
                }
                else
                {
                    // Note: we want this predicate without division:
                    // lower < numerator / denominator, where denominator < 0
                    // Since denominator < 0, we have to flip the inequality:
                    // lower < numerator / denominator <==> denominator * lower > numerator.
                    if (denominator < 0.0f && numerator < lower * denominator)
                    {
                        // Increase lower.
                        // The segment enters this half-space.
                        lower = numerator / denominator;
                        index = i;
                    }
                    else if (denominator > 0.0f && numerator < upper * denominator)
                    {
                        // Decrease upper.
                        // The segment exits this half-space.
                        upper = numerator / denominator;
                    }
                }

                // An empty interval means the segment leaves some half-space before entering
                // another.
                if (upper < lower)
                {
                    return SegmentCollide.MissCollide;
                }
            }

            // index stays -1 when no edge raised lower, which means p1 is already inside every
            // half-space, so the result is StartInsideCollide with lambda 0.
            if (0 <= index)
            {
                lambda = lower;
                normal = MathUtils.Mul(xf.R, _normals[index]);
                return SegmentCollide.HitCollide;
            }

            lambda = 0.0f;
            return SegmentCollide.StartInsideCollide;
        }

        public void Create(BroadPhase broadPhase)
        {
            // Passes the current Aabb field and this shape as the proxy's owner; the returned id
            // is what Synchronize and Destroy use.
            ProxyId = broadPhase.CreateProxy(Aabb, this);
        }

        public void Destroy(BroadPhase broadPhase)
        {
            if (ProxyId != PairManager.NullProxy)
            {
                broadPhase.DestroyProxy(ProxyId);
                // Resetting to NullProxy makes a second Destroy do nothing and stops Synchronize
                // from using the freed id.
                ProxyId = PairManager.NullProxy;
            }
        }

        public void Draw(SpriteBatch sb, SpriteFont font)
        {
            // Labels the proxy id 10 units off the box's lower bound on Y.
            sb.DrawString(font, $"{ProxyId}", Aabb.LowerBound - new Vector2(0, 10), Color.White);
        }

        /// <summary>
        /// Shifts the local vertices in place. Normals stay valid because translation keeps edge
        /// directions, but Center is only recomputed by SetCenter or BuildEdges.
        /// </summary>
        public void Offset(float x, float y)
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                var v = _vertices[i];
                _vertices[i] = new Vector2(v.X + x, v.Y + y);
            }
        }
    }
}
