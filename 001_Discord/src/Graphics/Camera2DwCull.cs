using System;
using Discord.Collisions;
using Microsoft.Xna.Framework;

namespace Discord.Graphics
{
    /// <summary>
    /// The point a camera follows. While Clamp is set the camera sits on it exactly instead of
    /// easing toward it.
    /// </summary>
    public class CameraPosition
    {
        public Vector2 Position { get; set; }
        public bool Clamp { get; set; }
    }

    /// <summary>
    /// A 2-D camera: Position is the world point at the centre of the screen. It eases toward its
    /// tracking point and target zoom, keeps its view inside the world bounds, and gives the
    /// visible world rectangle for culling.
    /// </summary>
    public class Camera2DwCull
    {
        public Vector2 Min;
        public Vector2 Max;

        readonly float _zoomRate;
        readonly float _smoothing;
        Vector2 _position;

        public Camera2DwCull(Vector2 size, Vector2 position, float rotation, float rotationRate, float zoom,
            float zoomRate, float minZoom, float maxZoom, Rectangle bounds, float smoothing)
        {
            Size = size;
            _position = position;
            Zoom = zoom;
            TargetZoom = zoom;
            _zoomRate = zoomRate;
            _smoothing = smoothing;
            Min = new Vector2(bounds.Left, bounds.Top);
            Max = new Vector2(bounds.Right, bounds.Bottom);
        }

        public Vector2 Size { get; private set; }
        public float Zoom { get; set; }
        public float TargetZoom { get; set; }
        public CameraPosition TrackingPoly { get; set; }

        public float InvZoom
        {
            get { return 1f / Zoom; }
        }

        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Moves the camera onto a point at once, without easing.
        /// </summary>
        public void SetPosition(Vector2 position)
        {
            _position = ClampToBounds(position);
        }

        public void Update(GameTime gameTime, float elapsed)
        {
            float frames = elapsed * 60f;
            Zoom = MathHelper.Lerp(Zoom, TargetZoom, Math.Min(1f, _zoomRate * frames));
            if (TrackingPoly != null)
            {
                if (TrackingPoly.Clamp)
                    _position = TrackingPoly.Position;
                else
                    _position = Vector2.Lerp(_position, TrackingPoly.Position, Math.Min(1f, _smoothing * frames));
            }
            _position = ClampToBounds(_position);
        }

        /// <summary>
        /// Keeps the visible area inside the world bounds; along an axis where the world is
        /// smaller than the view, the camera centres on the world.
        /// </summary>
        Vector2 ClampToBounds(Vector2 position)
        {
            Vector2 half = Size * 0.5f * InvZoom;
            Vector2 low = Min + half;
            Vector2 high = Max - half;
            position.X = low.X > high.X ? (Min.X + Max.X) / 2 : MathHelper.Clamp(position.X, low.X, high.X);
            position.Y = low.Y > high.Y ? (Min.Y + Max.Y) / 2 : MathHelper.Clamp(position.Y, low.Y, high.Y);
            return position;
        }

        public Matrix CameraMatrix
        {
            get
            {
                return Matrix.CreateTranslation(-_position.X, -_position.Y, 0) *
                       Matrix.CreateScale(Zoom, Zoom, 1) *
                       Matrix.CreateTranslation(Size.X / 2, Size.Y / 2, 0);
            }
        }

        public Vector2 WorldToScreen(Vector2 world)
        {
            return Vector2.Transform(world, CameraMatrix);
        }

        /// <summary>
        /// The visible world rectangle.
        /// </summary>
        public Rectangle ViewPort
        {
            get
            {
                Vector2 half = Size * 0.5f * InvZoom;
                return new Rectangle((int)(_position.X - half.X), (int)(_position.Y - half.Y),
                    (int)(half.X * 2), (int)(half.Y * 2));
            }
        }

        public AABB BoundingBox
        {
            get
            {
                Vector2 half = Size * 0.5f * InvZoom;
                return new AABB { LowerBound = _position - half, UpperBound = _position + half };
            }
        }
    }
}
