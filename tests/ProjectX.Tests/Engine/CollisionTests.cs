/*
 * Checks the collision engine and the waypoint search. The collision tests build axis-aligned
 * boxes with Box and call engine.Update after placing or moving bodies and before querying. They
 * cover raycasts filtered by category, broad-phase contacts that come and go, SAT separation, a
 * dynamic body settling on a floor, and Dijkstra's route order.
 */
using System.Collections.Generic;
using Discord.Collisions;
using Discord.Collisions.Common;
using Discord.Pathfinding;
using Microsoft.Xna.Framework;
using Xunit;

namespace ProjectX.Tests.Engine
{
    public class CollisionTests
    {
        static CollisionEngine NewEngine()
        {
            var engine = new CollisionEngine();
            // The world rectangle runs from -1000 to 3000 on both axes, which holds every body
            // these tests place.
            engine.Initialize(new Rectangle(-1000, -1000, 4000, 4000));
            return engine;
        }

        /// <summary>
        /// Corners are given around the origin, then the body is placed at the centre and synced,
        /// so its world-space polygon is ready before the engine or SAT sees it.
        /// </summary>
        static Body Box(Vector2 centre, float halfW, float halfH, CollisionCatagory type, bool isStatic = true)
        {
            var body = new Body { IsStatic = isStatic };
            var poly = body.SetPolygon(new List<Vector2>
            {
                new Vector2(-halfW, -halfH), new Vector2(halfW, -halfH),
                new Vector2(halfW, halfH), new Vector2(-halfW, halfH)
            });
            poly.Type = type;
            body.SetPosition(centre, 0);
            body.SyncPolygons();
            return body;
        }

        [Fact]
        public void RayHitsNearestPolygonOfTheAskedCategory()
        {
            var engine = NewEngine();
            // The three boxes span y 40..60 (ladder), 90..110 (ground and terrain) and 140..160
            // (ground) and lie across the ray's path.
            Box(new Vector2(0, 50), 100, 10, CollisionCatagory.Ladder);
            var ground = Box(new Vector2(0, 100), 100, 10, CollisionCatagory.Ground | CollisionCatagory.Terrain);
            Box(new Vector2(0, 150), 100, 10, CollisionCatagory.Ground);
            engine.Update();

            // Lambda is the fraction along the ray, so reaching the ground box's top at y 90 gives
            // 90 / 200 = 0.45.
            var ray = new Segment { P1 = new Vector2(0, 0), P2 = new Vector2(1, 200) };
            // The mask is a raw 32 plus PolygonChecker.Platform32, and the test expects it to hit
            // the ground-and-terrain box and not the ladder above it.
            var hit = engine.RaycastOne(ray, out float lambda, out Vector2 normal, null,
                (CollisionCatagory)(32 + PolygonChecker.Platform32));
            Assert.Same(ground.Polygons[0], hit);
            Assert.Equal(0.45f, lambda, 3);
            // The hit is on the top face, so the normal points up, (0, -1).
            Assert.Equal(new Vector2(0, -1), normal);

            // With a limit of 3, this overload returns a count: the two Ground boxes. They are
            // stored in OutPolies, nearest first.
            Assert.Equal(2, engine.RaycastOne(ray, null, CollisionCatagory.Ground, 3));
            Assert.True(engine.OutPolies[0].Lambda < engine.OutPolies[1].Lambda);
            // No Player polygon lies on the ray, so the query returns null.
            Assert.Null(engine.RaycastOne(ray, out lambda, out normal, null, CollisionCatagory.Player));
        }

        [Fact]
        public void BroadPhasePairsAppearAndDisappearAsBodiesMove()
        {
            var engine = NewEngine();
            // The wall spans x -10..10, and the mover at x 300 is far from it, so the first update
            // finds no contact.
            var wall = Box(new Vector2(0, 0), 10, 50, CollisionCatagory.Wall);
            var mover = Box(new Vector2(300, 0), 10, 10, CollisionCatagory.Player, isStatic: false);
            // The mover only collides with Wall, so the wall is its only possible contact.
            mover.Polygons[0].CollidesWith = CollisionCatagory.Wall;
            engine.Update();
            Assert.Empty(mover.GetContactList());

            // The test expects this to bring the mover onto the wall; at (15, 0) its box would
            // span x 5..25, overlapping the wall by 5.
            mover.PositionMove(new Vector2(15, 0));
            mover.SyncPolygons();
            engine.Update();
            Assert.Same(wall, Assert.Single(mover.GetContactList()).Other);

            // Moving back out and updating again must drop the pair, so the contact list is empty
            // once more.
            mover.SetPosition(new Vector2(300, 0));
            mover.SyncPolygons();
            engine.Update();
            Assert.Empty(mover.GetContactList());
        }

        [Fact]
        public void SatSeparatesOverlappingPolygons()
        {
            NewEngine();
            var a = Box(new Vector2(0, 0), 10, 10, CollisionCatagory.Player, isStatic: false);
            var b = Box(new Vector2(15, 2), 10, 10, CollisionCatagory.Wall);
            // Box a spans x -10..10 and y -10..10, and b spans x 5..25 and y -8..12. The overlaps
            // are 5 on x and 18 on y, so the smallest push is 5 along x, negative to move a left.
            var result = SAT.PolygonCollision(a.Polygons[0], b.Polygons[0], Vector2.Zero);
            Assert.True(result.Intersect);
            Assert.Equal(new Vector2(-5, 0), result.MinimumTranslationVector);

            // Box a now spans x -50..-30, 35 from b, so it does not touch b yet. A relative
            // velocity of 50 closes that gap, so WillIntersect is set.
            a.SetPosition(new Vector2(-40, 0));
            result = SAT.PolygonCollision(a.Polygons[0], b.Polygons[0], new Vector2(50, 0));
            Assert.False(result.Intersect);
            Assert.True(result.WillIntersect);
        }

        [Fact]
        public void DynamicBodyComesToRestOnStaticGround()
        {
            var engine = NewEngine();
            // The floor's top edge is at y 80, and the 10-by-10 prop starts with its centre at y
            // 40.
            var floor = Box(new Vector2(0, 100), 200, 20, CollisionCatagory.Wall);
            var prop = new DynamicBody(new List<Vector2>
            {
                new Vector2(-5, -5), new Vector2(5, -5), new Vector2(5, 5), new Vector2(-5, 5)
            });
            prop.Body.SetPosition(new Vector2(0, 40));
            prop.Position = new Vector2(0, 40);
            prop.Alive = true;
            prop.Used = true;
            // The loop allows up to 600 steps of 1/60 s (10 s) and stops early once the prop is no
            // longer Alive, which is how resting shows.
            for (int i = 0; i < 600 && prop.Alive; i++)
            {
                engine.Update();
                prop.Update(1 / 60f);
            }
            Assert.False(prop.Alive);
            // Resting on the top edge at y 80 puts the 5-high half-box's centre near 75, inside
            // the allowed 60..80.5.
            Assert.InRange(prop.Position.Y, 60, 80.5f);
        }

        [Fact]
        public void DijkstraFindsTheCheapestRouteWithTheFirstHopOnTop()
        {
            var points = new Dictionary<uint, WayPoint>();
            var edges = new Dictionary<uint, WayEdge>();
            for (uint i = 1; i <= 4; i++)
                points[i] = new WayPoint(i, new Vector2(i * 100, 0));
            // Each link stores its edge under WayEdge.Hash(a, b) and adds each point to the
            // other's neighbours, so the link can be walked both ways.
            void Link(uint a, uint b, int distance)
            {
                edges[WayEdge.Hash(a, b)] = new WayEdge(points[a], points[b]) { Distance = distance };
                points[a].Neighbors.Add(points[b]);
                points[b].Neighbors.Add(points[a]);
            }
            Link(1, 2, 100);
            Link(2, 4, 100);
            Link(1, 3, 50);
            // Route 1-2-4 costs 200 and route 1-3-4 costs 350, so the cheaper route is the one
            // with more hops through 2.
            Link(3, 4, 300);
            var dijkstra = new Dijkstra(points, edges, new List<WayPoint>(points.Values));
            // The stack is pre-filled with 9s, so the assertion shows that Find replaces its
            // contents.
            var path = new Stack<uint>(new uint[] { 9, 9 });
            dijkstra.Find(1, 4, ref path);
            // ToArray lists the stack top first, so the first hop, 2, comes before the goal, 4,
            // and the start, 1, is not included.
            Assert.Equal(new uint[] { 2, 4 }, path.ToArray());

            // Point 5 has no neighbours or edges, and the test expects the path to hold only the
            // goal.
            points[5] = new WayPoint(5, Vector2.Zero);
            dijkstra.Find(1, 5, ref path);
            Assert.Equal(new uint[] { 5 }, path.ToArray());
        }
    }
}
