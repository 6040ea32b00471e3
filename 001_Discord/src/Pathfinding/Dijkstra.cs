using System;
using System.Collections.Generic;

namespace Discord.Pathfinding
{
    /// <summary>
    /// Kinds of edge, one bit each, per end of an edge.
    /// </summary>
    [Flags]
    public enum WayEdgeType
    {
        none = 0,
        None = none,
        Jump = 1 << 0,
        Water = 1 << 1,
        Swim = 1 << 2,
        Wall = 1 << 3,
        Cover = 1 << 4,
        KillFloor = 1 << 5,
        Team1 = 1 << 6,
        Team2 = 1 << 7,
        DefensiveLeft = 1 << 8,
        DefensiveRight = 1 << 9,
    }

    /// <summary>
    /// Shortest routes over the waypoint graph. An edge costs its distance plus the weight of the
    /// end it is left from.
    /// </summary>
    public class Dijkstra : IDisposable
    {
        Dictionary<uint, WayPoint> _points;
        Dictionary<uint, WayEdge> _edges;
        readonly Dictionary<uint, long> _cost = new Dictionary<uint, long>();
        readonly Dictionary<uint, uint> _previous = new Dictionary<uint, uint>();
        readonly PriorityQueue<uint, long> _open = new PriorityQueue<uint, long>();

        public Dijkstra(Dictionary<uint, WayPoint> pointsById, Dictionary<uint, WayEdge> edges, List<WayPoint> points)
        {
            _points = pointsById;
            _edges = edges;
        }

        /// <summary>
        /// Clears path and fills it so that Peek() is the first hop after from and the target
        /// lies at the bottom. When the target can't be reached, path holds the target alone.
        /// </summary>
        public void Find(uint from, uint to, ref Stack<uint> path)
        {
            path.Clear();
            _cost.Clear();
            _previous.Clear();
            _open.Clear();
            _cost[from] = 0;
            _open.Enqueue(from, 0);
            while (_open.TryDequeue(out uint id, out long cost))
            {
                if (id == to)
                    break;
                if (cost > _cost[id])
                    continue;
                WayPoint point = _points[id];
                foreach (WayPoint next in point.Neighbors)
                {
                    WayEdge edge;
                    if (!_edges.TryGetValue(WayEdge.Hash(id, next.ID), out edge))
                        continue;
                    long nextCost = cost + edge.Distance + Math.Max(0, edge.GetWeight(point));
                    long known;
                    if (_cost.TryGetValue(next.ID, out known) && known <= nextCost)
                        continue;
                    _cost[next.ID] = nextCost;
                    _previous[next.ID] = id;
                    _open.Enqueue(next.ID, nextCost);
                }
            }
            if (!_previous.ContainsKey(to))
            {
                path.Push(to);
                return;
            }
            for (uint at = to; at != from; at = _previous[at])
                path.Push(at);
        }

        public void Dispose()
        {
            _points = null;
            _edges = null;
        }
    }
}
