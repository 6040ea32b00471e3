/*
 * Represents a collidable body as a list of polygons placed by a shared transform, registered with
 * the static CollisionEngine, which must be assigned before polygons are added or the body is put
 * to sleep. Each body keeps a current transform and a second one projected ahead by the last move.
 * SyncPolygons hands both to every polygon so the broad phase can update its bounds.
 */
using System;
using System.Collections.Generic;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Collisions {
    public class Body {
        public static CollisionEngine CollisionEngine;
        public bool IsStatic;
        public Material Material;
        public bool OneWay;
        public List<Polygon> Polygons;
        internal LinkedList<ContactEdge> ContactList = new LinkedList<ContactEdge>();
        private bool _isSleeping;
        private Common.Transform _xf;
        /// <summary>
        /// Second transform: equal to _xf after SetPosition, and projected one step ahead after
        /// PositionMove.
        /// </summary>
        private Common.Transform _xf1;

        public Body() {
            ContactList.Clear();
            Polygons = new List<Polygon>();
            SetPosition(Vector2.Zero, 0f);
            Material = Material.Concrete;
        }

        public object Tag { get; set; }

        public bool IsSleeping {
            get => _isSleeping;
            // Putting the body to sleep returns every contact edge to the engine's pool and
            // empties the list; waking it only flips the flag.
            set {
                if (value) {
                    for (var edge = ContactList.First; edge != null; edge = edge.Next)
                        CollisionEngine.ContactManager.ContactEdgePool.Insert(edge.Value);
                    ContactList.Clear();
                }
                _isSleeping = value;
            }
        }

        public Texture2D NodeTexture { get; set; }

        public float Rotation => _xf.R.GetAngle();

        public Vector2 MovePosition {
            get => _xf.Position;
            set {
                // Assigning the current position does nothing, which leaves the projected
                // transform as it was.
                if (_xf.Position != value)
                    PositionMove(value);
            }
        }

        public Vector2 Position {
            get => _xf.Position;
            set => SetPosition(value);
        }

        public Vector2 GetWorldPoint(Vector2 localPoint) {
            // Rotates the local point by the matrix columns, then adds the body position.
            return new Vector2(
                _xf.Position.X + _xf.R.Col1.X * localPoint.X + _xf.R.Col2.X * localPoint.Y,
                _xf.Position.Y + _xf.R.Col1.Y * localPoint.X + _xf.R.Col2.Y * localPoint.Y);
        }

        public Vector2 GetWorldVector(ref Vector2 localVector) {
            // Rotation only, with no translation, so directions stay directions.
            return new Vector2(
                _xf.R.Col1.X * localVector.X + _xf.R.Col2.X * localVector.Y,
                _xf.R.Col1.Y * localVector.X + _xf.R.Col2.Y * localVector.Y);
        }

        /// <summary>
        /// Copies the vertices, creates a broad-phase proxy from the polygon's bounds, adds the
        /// body to the engine if missing, flags the new polygon and resyncs all polygons.
        /// </summary>
        public virtual Polygon SetPolygon(List<Vector2> verts) {
            var polygon = new Polygon();

            foreach (var v in verts) {
                polygon.Vertices.Add(v);
            }

            polygon.BuildEdges();
            polygon._body = this;

            Polygons.Add(polygon);

            polygon.ProxyId = CollisionEngine.ContactManager.BroadPhase.CreateProxy(polygon.Aabb, polygon);

            if (!CollisionEngine.Bodies.Contains(this))
                CollisionEngine.AddCollidable(this);

            CollisionEngine.Flags |= CollisionEngine.EngineFlags.NewPolygon;

            SyncPolygons();
            return polygon;
        }

        public LinkedList<ContactEdge> GetContactList() {
            // Returns the live list, so a caller's changes affect the body.
            return ContactList;
        }

        public void PositionMove(Vector2 pos) {
            // Extrapolates by the last step: moving from (0,0) to (2,0) sets _xf1 to (4,0).
            _xf1.Set(pos + (pos - _xf.Position));
            _xf.Set(pos);
        }

        public void PositionMove(Vector2 pos, float angle) {
            // Only the position is extrapolated; both transforms take the new angle.
            _xf1.Set(pos + (pos - _xf.Position), angle);
            _xf.Set(pos, angle);
        }

        public void SetPosition(Vector2 pos) {
            _xf.Set(pos);
            // Teleports without projected motion, since both transforms match.
            _xf1 = _xf;
        }

        public void SetPosition(Vector2 pos, float angle) {
            _xf.Set(pos, angle);
            _xf1 = _xf;
        }

        public void SyncPolygons() {
            var boardPhase = CollisionEngine.ContactManager.BroadPhase;

            for (var i = 0; i < Polygons.Count; i++) {
                Polygons[i].Synchronize(boardPhase, ref _xf1, ref _xf);
            }
        }

        public void DrawPrimatives(PrimitiveBatch pb) {
            for (var i = 0; i < Polygons.Count; i++)
                Polygons[i].DrawPrimatives(pb, _xf);
        }

        public void Draw(SpriteBatch sb, SpriteFont font) {
            for (var i = 0; i < Polygons.Count; i++)
                Polygons[i].Draw(sb, font);
        }

        public void GetTransform(out Common.Transform xf) {
            xf = _xf;
        }
    }
}
