/*
 * Builds the drawable parts of a map: a vertex of position and texture coordinate, meshes that
 * keep their triangles in a vertex buffer, and layer lists that group meshes by depth. FromPolygon
 * fans a convex polygon into triangles with UVs tiled in world space, and Quad gives the six
 * vertices of a textured rectangle. AnimatedQuad rebuilds its quad whenever a frame's time runs
 * out. A layer's Dispose releases the vertex buffers of its meshes; animated quads hold only
 * arrays and are just dropped from their list.
 */
using System;
using System.Collections.Generic;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics
{
    /// <summary>
    /// A map vertex: a world position and a texture coordinate.
    /// </summary>
    public struct VertexPositionNormal : IVertexType
    {
        public Vector3 Position;
        public Vector2 UV;

        /// <summary>
        /// Position is a Vector3 of 12 bytes, so UV starts at offset 12; changing or reordering the
        /// fields means changing these offsets.
        /// </summary>
        public static readonly VertexDeclaration Declaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

        public VertexPositionNormal(Vector2 position, Vector2 uv)
        {
            // Every map vertex gets z = 0, so the vertices carry no depth.
            Position = new Vector3(position, 0);
            UV = uv;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return Declaration; }
        }
    }

    /// <summary>
    /// Triangles in one texture, held in a vertex buffer.
    /// </summary>
    public class TexturedMesh : IDisposable
    {
        public Texture2D Texture;
        public VertexBuffer Buffer;
        public int NumTriangles;

        public TexturedMesh(GraphicsDevice device, Texture2D texture, VertexPositionNormal[] triangles)
        {
            Texture = texture;
            // Every three vertices make one triangle, so a length that is not a multiple of three
            // leaves its extra vertices uncounted.
            NumTriangles = triangles.Length / 3;
            // The data is written once here and the buffer is created write-only.
            Buffer = new VertexBuffer(device, VertexPositionNormal.Declaration, triangles.Length, BufferUsage.WriteOnly);
            Buffer.SetData(triangles);
        }

        /// <summary>
        /// A convex polygon filled with its texture tiled in world space.
        /// </summary>
        public static TexturedMesh FromPolygon(GraphicsDevice device, Texture2D texture, List<Vector2> polygon)
        {
            var size = new Vector2(texture.Width, texture.Height);
            // A fan of n vertices gives n - 2 triangles, each sharing vertex 0: a square of 4
            // vertices gives 2 triangles and 6 vertices. The polygon needs at least three
            // vertices.
            var triangles = new VertexPositionNormal[(polygon.Count - 2) * 3];
            for (int i = 1; i < polygon.Count - 1; i++)
            {
                // UV is the world position divided by the texture size, so with a 256×256 texture
                // a vertex at (512, 128) gets UV (2, 0.5).
                triangles[(i - 1) * 3] = new VertexPositionNormal(polygon[0], polygon[0] / size);
                triangles[(i - 1) * 3 + 1] = new VertexPositionNormal(polygon[i], polygon[i] / size);
                triangles[(i - 1) * 3 + 2] = new VertexPositionNormal(polygon[i + 1], polygon[i + 1] / size);
            }
            return new TexturedMesh(device, texture, triangles);
        }

        /// <summary>
        /// The six vertices of a rectangle showing one region of a texture.
        /// </summary>
        public static VertexPositionNormal[] Quad(Vector2 centre, Vector2 size, Rectangle source, Texture2D texture)
        {
            Vector2 half = size / 2;
            // The source edges are scaled into texture space: source (64, 0, 32, 32) on a 128×128
            // texture gives uv0 (0.5, 0) and uv1 (0.75, 0.25).
            var uv0 = new Vector2((float)source.Left / texture.Width, (float)source.Top / texture.Height);
            var uv1 = new Vector2((float)source.Right / texture.Width, (float)source.Bottom / texture.Height);
            var tl = new VertexPositionNormal(centre - half, uv0);
            var tr = new VertexPositionNormal(new Vector2(centre.X + half.X, centre.Y - half.Y), new Vector2(uv1.X, uv0.Y));
            var br = new VertexPositionNormal(centre + half, uv1);
            var bl = new VertexPositionNormal(new Vector2(centre.X - half.X, centre.Y + half.Y), new Vector2(uv0.X, uv1.Y));
            // Two triangles, tl-tr-br and tl-br-bl, share the tl-br diagonal and cover the
            // rectangle.
            return new[] { tl, tr, br, tl, br, bl };
        }

        public void Dispose()
        {
            Buffer.Dispose();
        }
    }

    /// <summary>
    /// Terrain fill of one depth: textured polygons drawn in order.
    /// </summary>
    public class TerrainLayer : IDisposable
    {
        public bool Alpha;
        public bool Additive;
        public List<TexturedMesh> Terrain = new List<TexturedMesh>();

        public void Dispose()
        {
            foreach (TexturedMesh mesh in Terrain)
                mesh.Dispose();
            Terrain.Clear();
        }
    }

    /// <summary>
    /// A prop that cycles through the frames of a sprite sheet, row by row.
    /// </summary>
    public class AnimatedQuad
    {
        public Texture2D Texture;
        public VertexPositionNormal[] AnimationVertices;
        readonly Vector2 _centre;
        readonly Vector2 _size;
        readonly Rectangle _firstFrame;
        readonly int _totalFrames;
        readonly int _framesPerRow;
        readonly float _frameTime;
        float _elapsed;
        int _frame;

        public AnimatedQuad(Texture2D texture, Vector2 centre, Vector2 size, Rectangle firstFrame, int totalFrames,
            int framesPerRow, int framesPerSecond)
        {
            Texture = texture;
            _centre = centre;
            _size = size;
            _firstFrame = firstFrame;
            // Counts are clamped to at least 1, so the modulo and division in UpdateAnimation and
            // the frame time never divide by zero; an fps of 0 becomes one frame a second.
            _totalFrames = Math.Max(1, totalFrames);
            _framesPerRow = Math.Max(1, framesPerRow);
            _frameTime = 1f / Math.Max(1, framesPerSecond);
            AnimationVertices = TexturedMesh.Quad(centre, size, firstFrame, texture);
        }

        public void UpdateAnimation(float elapsed)
        {
            _elapsed += elapsed;
            // At most one frame advances per call, and subtracting the frame time keeps the
            // leftover, so a long step is caught up over later calls.
            if (_elapsed < _frameTime)
                return;
            _elapsed -= _frameTime;
            _frame = (_frame + 1) % _totalFrames;
            // The frame index picks a cell of the grid: frame 5 with 4 frames per row is column 1,
            // row 1, one frame width right and one height down from the first frame.
            var source = new Rectangle(_firstFrame.X + _frame % _framesPerRow * _firstFrame.Width,
                _firstFrame.Y + _frame / _framesPerRow * _firstFrame.Height, _firstFrame.Width, _firstFrame.Height);
            // A new array replaces the old one on each frame change, so AnimationVertices must be
            // read again after each update.
            AnimationVertices = TexturedMesh.Quad(_centre, _size, source, Texture);
        }
    }

    /// <summary>
    /// Props of one depth, drawn with one parallax and blend.
    /// </summary>
    public class QuadLayer : IDisposable
    {
        public bool Parallax;
        /// <summary>
        /// Loader sets Parallax only when this value differs from 1.
        /// </summary>
        public float ParalaxValue = 1;
        public bool AlphaTest;
        public bool Addative;
        public List<TexturedMesh> Quads = new List<TexturedMesh>();
        public List<AnimatedQuad> AnimatedQuads = new List<AnimatedQuad>();

        public void Dispose()
        {
            foreach (TexturedMesh mesh in Quads)
                mesh.Dispose();
            Quads.Clear();
            // Animated quads hold no vertex buffer, so there is nothing to dispose for them.
            AnimatedQuads.Clear();
        }
    }

    /// <summary>
    /// A sprite behind or in front of the map that scrolls, follows the camera with parallax, or
    /// stays put. Layers above 2 are drawn behind the map.
    /// </summary>
    public class BackgroundLayer
    {
        public Sprite sprite;
        public BackLayerType BackType;
        public float ParallaxValue = 1;
        public Vector2 Offset;
        public Vector2 Velocity;
        public float ScrollerOffsetX;
        /// <summary>
        /// Loader gives this a default of 3, which puts a background behind the map.
        /// </summary>
        public float layer;
    }
}
