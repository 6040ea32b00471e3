/*
 * Builds solid-colour textures pixel by pixel and wraps them in three brushes that draw circles,
 * lines and rectangles through a SpriteBatch. Each brush keeps its size and colours from the
 * constructor but only creates its texture in Load, so Load must run with a GraphicsDevice before
 * any Draw call. The circle and rectangle brushes set the sprite origin at the texture's centre,
 * so the position they are given is the shape's centre. The line brush instead stretches and
 * rotates a single white pixel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord
{
    /// <summary>
    /// Builds plain textures in code, for debug drawing and simple bars.
    /// </summary>
    public static class DrawingHelper
    {
        public static Texture2D CreateRectangleTexture(GraphicsDevice device, int width, int height, Color color)
        {
            // Passing the same colour as fill and border gives a uniform rectangle.
            return CreateRectangleTexture(device, width, height, color, color);
        }

        /// <summary>
        /// A rectangle filled with one colour and framed by a one-pixel border of another.
        /// </summary>
        public static Texture2D CreateRectangleTexture(GraphicsDevice device, int width, int height, Color fill, Color border)
        {
            var texture = new Texture2D(device, width, height);
            // Pixels are stored row by row, so pixel (x, y) sits at y * width + x; with width 4,
            // pixel (1, 2) is index 9.
            var data = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    data[y * width + x] = (x == 0 || y == 0 || x == width - 1 || y == height - 1) ? border : fill;
            texture.SetData(data);
            return texture;
        }

        /// <summary>
        /// A disc of the given radius filled with one colour and ringed by a one-pixel border.
        /// </summary>
        public static Texture2D CreateCircleTexture(GraphicsDevice device, int radius, Color fill, Color border)
        {
            // The size is odd so that pixel (radius, radius) is the exact centre; radius 3 gives a
            // 7x7 texture.
            int size = radius * 2 + 1;
            var texture = new Texture2D(device, size, size);
            var data = new Color[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(radius, radius));
                    // The distance from the centre picks each pixel's colour. With radius 3, the
                    // corner (0,0) is about 4.24 away and stays transparent, (0,3) is exactly 3
                    // away and takes the border colour, and the centre (3,3) takes the fill
                    // colour.
                    data[y * size + x] = d > radius ? Color.Transparent : (d > radius - 1 ? border : fill);
                }
            texture.SetData(data);
            return texture;
        }
    }

    /// <summary>
    /// Draws a filled circle centred on a point.
    /// </summary>
    public class CircleBrush
    {
        readonly int _radius;
        readonly Color _fill;
        readonly Color _border;
        /// <summary>
        /// Stays null until Load creates it.
        /// </summary>
        Texture2D _texture;
        Vector2 _origin;

        public CircleBrush(int radius, Color fill, Color border)
        {
            _radius = radius;
            _fill = fill;
            _border = border;
        }

        public void Load(GraphicsDevice device)
        {
            _texture = DrawingHelper.CreateCircleTexture(device, _radius, _fill, _border);
            // Puts the origin at the centre pixel, so the position passed to Draw is where the
            // disc is centred.
            _origin = new Vector2(_radius, _radius);
        }

        public void Draw(SpriteBatch sb, Vector2 position, Color color)
        {
            sb.Draw(_texture, position, null, color, 0, _origin, 1, SpriteEffects.None, 0);
        }

        public void Draw(SpriteBatch sb, Vector2 position, Color color, int scale, float layerDepth)
        {
            // The integer scale enlarges the disc around its centre; for example, 2 doubles the
            // drawn diameter.
            sb.Draw(_texture, position, null, color, 0, _origin, scale, SpriteEffects.None, layerDepth);
        }
    }

    /// <summary>
    /// Draws straight lines of a fixed thickness by stretching a one-pixel texture.
    /// </summary>
    public class LineBrush
    {
        readonly int _thickness;
        readonly Color _color;
        Texture2D _texture;

        public LineBrush(int thickness, Color color)
        {
            _thickness = thickness;
            _color = color;
        }

        public void Load(GraphicsDevice device)
        {
            // A 1x1 white pixel can take any tint at draw time, which lets one texture serve every
            // colour.
            _texture = DrawingHelper.CreateRectangleTexture(device, 1, 1, Color.White);
        }

        public void Draw(SpriteBatch sb, Vector2 start, Vector2 end)
        {
            // Uses the colour given to the constructor and layer depth 0.
            Draw(sb, start, end, 0, _color);
        }

        public void Draw(SpriteBatch sb, Vector2 start, Vector2 end, float layerDepth, Color color)
        {
            Vector2 edge = end - start;
            // Atan2 gives the line's direction; from (0,0) to (0,10) it is pi/2, so the pixel is
            // rotated to point straight down the y axis.
            float angle = (float)Math.Atan2(edge.Y, edge.X);
            // The origin (0, 0.5) is the middle of the pixel's left side. This makes the line
            // start exactly at start and sit centred across its thickness. The x scale is the
            // line's length and the y scale is its thickness, so from (0,0) to (3,4) the pixel
            // stretches to 5 by the thickness.
            sb.Draw(_texture, start, null, color, angle, new Vector2(0, 0.5f),
                new Vector2(edge.Length(), _thickness), SpriteEffects.None, layerDepth);
        }
    }

    /// <summary>
    /// Draws a filled, bordered rectangle centred on a point.
    /// </summary>
    public class RectangleBrush
    {
        readonly Color _fill;
        readonly Color _border;
        Texture2D _texture;

        /// <summary>
        /// Also used to find the centre origin on every draw.
        /// </summary>
        public int Width { get; private set; }
        public int Height { get; private set; }

        public RectangleBrush(int width, int height, Color fill, Color border)
        {
            Width = width;
            Height = height;
            _fill = fill;
            _border = border;
        }

        public void Load(GraphicsDevice device)
        {
            _texture = DrawingHelper.CreateRectangleTexture(device, Width, Height, _fill, _border);
        }

        public void Draw(SpriteBatch sb, Vector2 centre, float layerDepth)
        {
            // The origin is half the size, which centres the rectangle on the point; a width of 5
            // gives an origin x of 2.5. White leaves the texture's own colours unchanged.
            sb.Draw(_texture, centre, null, Color.White, 0, new Vector2(Width / 2f, Height / 2f), 1,
                SpriteEffects.None, layerDepth);
        }

        public void Draw(SpriteBatch sb, Vector2 centre, Color color)
        {
            // This overload tints the texture and always draws at layer depth 0.
            sb.Draw(_texture, centre, null, color, 0, new Vector2(Width / 2f, Height / 2f), 1,
                SpriteEffects.None, 0);
        }
    }
}
