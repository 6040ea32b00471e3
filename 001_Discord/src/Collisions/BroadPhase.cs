using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Discord.Collisions
{
    /// <summary>
    /// Told by the broad phase when two proxies start and stop overlapping.
    /// </summary>
    public abstract class PairCallback
    {
        /// <summary>
        /// Returns the contact for the new pair, or null when the pair needs none.
        /// </summary>
        public abstract Contact PairAdded(Polygon proxyUserData1, Polygon proxyUserData2);

        public abstract void PairRemoved(Polygon proxyUserData1, Polygon proxyUserData2, Contact pairUserData);
    }

    public static class PairManager
    {
        /// <summary>
        /// The proxy id of a polygon that is not in the broad phase.
        /// </summary>
        public const ushort NullProxy = ushort.MaxValue;
    }

    /// <summary>
    /// Sweep and prune over the polygons' bounding boxes. Commit sorts the proxies along x, finds
    /// every overlapping pair, and reports pairs that began or stopped overlapping to the
    /// callback. A pair whose contact was destroyed while it still overlaps is offered again, so
    /// a body that wakes up gets its contacts back.
    /// </summary>
    public class BroadPhase : IDisposable
    {
        class Proxy
        {
            public ushort Id;
            public AABB Box;
            public Polygon Polygon;
        }

        readonly AABB _worldBounds;
        readonly PairCallback _callback;
        readonly List<Proxy> _proxies = new List<Proxy>();
        readonly List<Proxy> _sorted = new List<Proxy>();
        readonly Stack<ushort> _freeIds = new Stack<ushort>();
        Dictionary<uint, Contact> _pairs = new Dictionary<uint, Contact>();
        Dictionary<uint, Contact> _nextPairs = new Dictionary<uint, Contact>();
        readonly List<Proxy> _segmentCandidates = new List<Proxy>();
        readonly List<Proxy> _queryCandidates = new List<Proxy>();
        float[] _keys = new float[10];

        public BroadPhase(AABB worldBounds, PairCallback callback)
        {
            _worldBounds = worldBounds;
            _callback = callback;
        }

        public ushort CreateProxy(AABB aabb, Polygon polygon)
        {
            ushort id = _freeIds.Count > 0 ? _freeIds.Pop() : (ushort)_proxies.Count;
            var proxy = new Proxy { Id = id, Box = aabb, Polygon = polygon };
            if (id == _proxies.Count)
                _proxies.Add(proxy);
            else
                _proxies[id] = proxy;
            _sorted.Add(proxy);
            return id;
        }

        public void DestroyProxy(ushort id)
        {
            Proxy proxy = _proxies[id];
            _sorted.Remove(proxy);
            _proxies[id] = null;
            _freeIds.Push(id);
            var keys = new List<uint>();
            foreach (var pair in _pairs)
                if ((pair.Key >> 16) == id || (pair.Key & 0xFFFF) == id)
                    keys.Add(pair.Key);
            foreach (uint key in keys)
            {
                Proxy other = _proxies[(int)((key >> 16) == id ? key & 0xFFFF : key >> 16)];
                _callback.PairRemoved(proxy.Polygon, other?.Polygon, _pairs[key]);
                _pairs.Remove(key);
            }
        }

        public void MoveProxy(ushort id, ref AABB aabb)
        {
            _proxies[id].Box = aabb;
        }

        /// <summary>
        /// Whether the box overlaps the world bounds.
        /// </summary>
        public bool InRange(ref AABB aabb)
        {
            return AABB.Intersects(aabb, _worldBounds);
        }

        public bool TestOverlap(int a, int b)
        {
            Proxy pa = _proxies[a], pb = _proxies[b];
            return pa != null && pb != null && AABB.Intersects(pa.Box, pb.Box);
        }

        static uint Key(ushort a, ushort b)
        {
            return a < b ? ((uint)a << 16) | b : ((uint)b << 16) | a;
        }

        static bool IsLive(Contact c, Polygon a, Polygon b)
        {
            return c != null && c.LinkedListNode.List != null &&
                   ((c.GetPolyA == a && c.GetPolyB == b) || (c.GetPolyA == b && c.GetPolyB == a));
        }

        public void Commit()
        {
            SortAlongX();
            _nextPairs.Clear();
            for (int i = 0; i < _sorted.Count; i++)
            {
                Proxy a = _sorted[i];
                for (int j = i + 1; j < _sorted.Count; j++)
                {
                    Proxy b = _sorted[j];
                    if (b.Box.LowerBound.X > a.Box.UpperBound.X)
                        break;
                    if (b.Box.LowerBound.Y > a.Box.UpperBound.Y || a.Box.LowerBound.Y > b.Box.UpperBound.Y)
                        continue;
                    uint key = Key(a.Id, b.Id);
                    Contact contact;
                    if (!_pairs.TryGetValue(key, out contact) || !IsLive(contact, a.Polygon, b.Polygon))
                        contact = _callback.PairAdded(a.Polygon, b.Polygon);
                    _nextPairs[key] = contact;
                }
            }
            foreach (var pair in _pairs)
            {
                if (!_nextPairs.ContainsKey(pair.Key))
                    _callback.PairRemoved(_proxies[(int)(pair.Key >> 16)].Polygon,
                        _proxies[(int)(pair.Key & 0xFFFF)].Polygon, pair.Value);
            }
            var swap = _pairs;
            _pairs = _nextPairs;
            _nextPairs = swap;
        }

        /// <summary>
        /// Insertion sort by the lower x bound: the order barely changes between steps.
        /// </summary>
        void SortAlongX()
        {
            for (int i = 1; i < _sorted.Count; i++)
            {
                Proxy p = _sorted[i];
                int j = i - 1;
                while (j >= 0 && _sorted[j].Box.LowerBound.X > p.Box.LowerBound.X)
                {
                    _sorted[j + 1] = _sorted[j];
                    j--;
                }
                _sorted[j + 1] = p;
            }
        }

        /// <summary>
        /// Fills results with the polygons the segment hits, nearest first by the sort key;
        /// a negative key skips a polygon. Returns how many were written, at most maxCount.
        /// </summary>
        public int QuerySegment(Segment segment, Polygon[] results, int maxCount, SortKeyFunc sortKey)
        {
            var box = new AABB
            {
                LowerBound = Vector2.Min(segment.P1, segment.P2),
                UpperBound = Vector2.Max(segment.P1, segment.P2)
            };
            if (_keys.Length < maxCount)
                _keys = new float[maxCount];
            float[] keys = _keys;
            int count = 0;
            _segmentCandidates.Clear();
            foreach (Proxy p in _sorted)
                if (AABB.Intersects(p.Box, box))
                    _segmentCandidates.Add(p);
            foreach (Proxy p in _segmentCandidates)
            {
                float key = sortKey(p.Polygon, ref segment);
                if (key < 0)
                    continue;
                int at = count;
                while (at > 0 && keys[at - 1] > key)
                    at--;
                if (at >= maxCount)
                    continue;
                for (int k = Math.Min(count, maxCount - 1); k > at; k--)
                {
                    keys[k] = keys[k - 1];
                    results[k] = results[k - 1];
                }
                keys[at] = key;
                results[at] = p.Polygon;
                if (count < maxCount)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Calls back for every polygon of the category whose box overlaps the given one.
        /// </summary>
        public void Query(AABB aabb, CollisionCatagory category, QueryMethod callback)
        {
            _queryCandidates.Clear();
            foreach (Proxy p in _sorted)
                if ((p.Polygon.Type & category) != 0 && AABB.Intersects(p.Box, aabb))
                    _queryCandidates.Add(p);
            foreach (Proxy p in _queryCandidates)
                callback(p.Polygon);
        }

        public void Dispose()
        {
            _proxies.Clear();
            _sorted.Clear();
            _pairs.Clear();
            _freeIds.Clear();
        }
    }
}
