/*
 * Models a graph of waypoints joined by edges. Each edge stores a separate type and weight for
 * each of its two ends and can report them by which end lies further left or right on X. Waypoints
 * hold a fixed ID, a movable position and a neighbour list. They draw themselves with a shared
 * circle texture and font that Initilize must set up before any Draw call. Edge names and hashes
 * depend on the two IDs but not on their order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace Discord.Pathfinding
{
    /// <summary>
    /// Undirected link; TypeA and weight1 belong to WayPoint1, and TypeB and weight2 belong to
    /// WayPoint2.
    /// </summary>
    public class WayEdge
    {
        public int Distance;

        public WayPoint WayPoint1;

        public WayPoint WayPoint2;

        public WayEdgeType TypeA = WayEdgeType.none;
        public WayEdgeType TypeB = WayEdgeType.none;

        public int weight1;
        public int weight2;

        public WayEdge(WayPoint w1, WayPoint w2)
        {
            this.WayPoint1 = w1;
            WayPoint2 = w2;
        }

        /// <summary>
        /// Returns the type stored for the right-hand end, so TypeB when WayPoint1 lies to the
        /// left. On equal X it returns TypeA, as GetRightEdgeType also does.
        /// </summary>
        public WayEdgeType GetLeftEdgeType()
        {
            if (WayPoint1.Position.X < WayPoint2.Position.X)
            {
                return this.TypeB;
            }
            else
            {
                return this.TypeA;
            }
        }

        public WayEdgeType GetRightEdgeType()
        {
            if (WayPoint1.Position.X > WayPoint2.Position.X)
            {
                return this.TypeB;
            }
            else
            {
                return this.TypeA;
            }
        }

        /// <summary>
        /// On equal X, both this method and GetRightWayPoint return WayPoint2.
        /// </summary>
        public WayPoint GetLeftWayPoint()
        {
            if (this.WayPoint1.Position.X < this.WayPoint2.Position.X)
            {
                return WayPoint1;
            }
            else
            {
                return WayPoint2;
            }
        }

        public WayPoint GetRightWayPoint()
        {
            if (this.WayPoint1.Position.X > this.WayPoint2.Position.X)
            {
                return WayPoint1;
            }
            else
            {
                return WayPoint2;
            }
        }


        /// <summary>
        /// Distance followed by the larger and smaller IDs; for example, distance 12 between IDs 3
        /// and 7 gives "12[7:3]".
        /// </summary>
        public string Name { get
            {
                return this.Distance.ToString() + "[" + (WayPoint2.ID > WayPoint1.ID ? WayPoint2.ID.ToString() + ":" + WayPoint1.ID.ToString() : WayPoint1.ID.ToString() + ":" + WayPoint2.ID.ToString()) + "]";
            } }

        /// <summary>
        /// Orders the two IDs so the pair hashes the same either way, packs the larger into the
        /// high 16 bits, then mixes the bits with shifts, adds and XORs. Example: 5 and 2 are
        /// swapped so the packed value is (5 &lt;&lt; 16) | 2.
        /// </summary>
        public static uint Hash(uint proxyId1, uint proxyId2)
        {

            // To ensure the hash is order independent.
            if (proxyId1 > proxyId2)
            {
                uint temp = proxyId1;
                proxyId1 = proxyId2;
                proxyId2 = temp;
            }

            uint k = (proxyId2 << 16) | proxyId1;

            // A 32 bit integer hash.
            k = ~k + (k << 15);
            k = k ^ (k >> 12);
            k = k + (k << 2);
            k = k ^ (k >> 4);
            k = k * 2057;
            k = k ^ (k >> 16);

            return k;
        }


        /// <summary>
        /// Returns int.MaxValue for a point that is neither end. SetWeight and SetType leave the
        /// edge unchanged for such points, and GetType returns none.
        /// </summary>
        public int GetWeight(WayPoint w)
        {
            if (w == WayPoint1)
                return weight1;
            else if (w == WayPoint2)
                return weight2;
            else
                return int.MaxValue;
        }

        public void SetWeight(WayPoint w, int T)
        {
            if (w == WayPoint1)
                weight1 = T;
            else if (w == WayPoint2)
                weight2 = T;
        }

        public WayEdgeType GetType(WayPoint w)
        {
            if (w == WayPoint1)
                return TypeA;
            else if (w == WayPoint2)
                return TypeB;
            else
                return WayEdgeType.none;
        }
        public void SetType(WayPoint w, WayEdgeType T)
        {
            if (w == WayPoint1)
                TypeA = T;
            else if (w == WayPoint2)
                TypeB = T;
        }

    }




public class WayPoint
    {
        readonly uint _id;

        bool _selected;
        public List<WayPoint> Neighbors = new List<WayPoint>();

        /// <summary>
        /// Next automatic ID, shared by all waypoints; only the position-only constructor reads and
        /// advances it.
        /// </summary>
        public static uint idCount = 0;

        public static CircleBrush _texture;
        readonly Vector2 StringOffset = new Vector2(-10, -20);
        private Vector2 _Position = Vector2.Zero;


        public static SpriteFont _font;

        public static void Initilize(GraphicsDevice gd, SpriteFont font)
        {
            _font = font;
            _texture = new CircleBrush(5, Color.White, Color.Black);
            _texture.Load(gd);
        }

        /// <summary>
        /// Uses the given ID and leaves idCount unchanged.
        /// </summary>
        public WayPoint(uint ID, Vector2 Position)
        {
            this._id = ID;
            this._Position = Position;
        }

        public void SetPosition(Vector2 p)
        {
            _Position = p;
        }
        public WayPoint(Vector2 P)
        {
            this._id = idCount;
            idCount++;
            this._Position = P;
        }

        public uint ID
        {
            get
            {
                return this._id;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public Vector2 Position
        {
            get { return this._Position; }
        }

        /// <summary>
        /// 40 by 40 square centred on the position, with the position truncated to whole pixels.
        /// </summary>
        public Rectangle Rect
        {
            get
            {
                return new Rectangle((int)this._Position.X - 20, (int)this._Position.Y - 20, 40, 40);
            }
        }

        /// <summary>
        /// Draws the ID label offset up and left of the point, then the circle in the given colour;
        /// the overload below picks red when selected and blue otherwise.
        /// </summary>
        public void Draw(SpriteBatch sb, Color color)
        {
            sb.DrawString(_font, _id.ToString(), this._Position + StringOffset, Color.DarkBlue);
            _texture.Draw(sb, this._Position, color);
        }

        public void Draw(SpriteBatch sb)
        {
            sb.DrawString(_font, _id.ToString(), this._Position + StringOffset, Color.DarkBlue);
            if (_selected)
            {
                _texture.Draw(sb, this._Position, Color.Red);
            }
            else
            {
                _texture.Draw(sb, this._Position, Color.Blue);
            }

        }

    }
}
