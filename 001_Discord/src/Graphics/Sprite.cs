/*
 * Draws a rectangular region of a texture through a SpriteBatch, turned and scaled about an origin
 * that defaults to the middle of the region. The public Draw overloads all pass Texture and Origin
 * on to SpriteBatch.Draw, but only the position-only ones read the Color and ScaleXY fields.
 * SpriteBox reuses a Sprite's texture, region and colour to fill a fixed destination rectangle.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Graphics
{
    /// <summary>
    /// A region of a texture, drawn centred on its origin (the middle of the region unless set).
    /// </summary>
    public class Sprite
    {
        public Texture2D Texture;
        public Rectangle SourceRect;
        public Vector2 Origin;
        public Color Color = Color.White;
        public Vector2 Position;
        public Vector2 ScaleXY = Vector2.One;

        /// <summary>
        /// Texture.Bounds covers the whole texture, so this sprite shows all of it.
        /// </summary>
        public Sprite(Texture2D texture)
            : this(texture, texture.Bounds)
        {
        }

        public Sprite(Texture2D texture, Rectangle sourceRect)
        {
            Texture = texture;
            SourceRect = sourceRect;
            // The origin is measured in texels from the region's top-left corner, so a 32x16
            // region gets (16, 8). It is set only here, so a later change to SourceRect leaves the
            // origin where it was.
            Origin = new Vector2(sourceRect.Width / 2f, sourceRect.Height / 2f);
        }

        public float ScaledWidth
        {
            get { return SourceRect.Width * ScaleXY.X; }
        }

        public float ScaledHeight
        {
            get { return SourceRect.Height * ScaleXY.Y; }
        }

        public void Draw(SpriteBatch sb)
        {
            Draw(sb, Position);
        }

        /// <summary>
        /// Uses the Color and ScaleXY fields, so non-uniform scaling is only possible here;
        /// rotation is always 0.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position)
        {
            sb.Draw(Texture, position, SourceRect, Color, 0, Origin, ScaleXY, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Scale is a flat 1, so ScaleXY has no effect on this call, and the colour comes from the
        /// argument rather than the Color field.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Color color, float rotation)
        {
            Draw(sb, position, SourceRect, color, rotation, 1);
        }

        public void Draw(SpriteBatch sb, Vector2 position, Color color, float rotation, float scale)
        {
            Draw(sb, position, SourceRect, color, rotation, scale);
        }

        /// <summary>
        /// Even with another source rectangle, the origin is still the one set for the
        /// constructor's region.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 position, Rectangle sourceRect, Color color, float scale)
        {
            Draw(sb, position, sourceRect, color, 0, scale);
        }

        void Draw(SpriteBatch sb, Vector2 position, Rectangle sourceRect, Color color, float rotation, float scale)
        {
            sb.Draw(Texture, position, sourceRect, color, rotation, Origin, scale, SpriteEffects.None, 0);
        }
    }

    /// <summary>
    /// A sprite stretched across to a given width, as a panel whose top-left corner is fixed.
    /// </summary>
    public class SpriteBox
    {
        readonly Sprite _sprite;
        readonly Rectangle _destination;

        public SpriteBox(Sprite sprite, Vector2 topLeft, int width)
        {
            _sprite = sprite;
            // The sprite's position is cut to whole pixels. The height is the sprite's region
            // height at construction, so only the width is stretched.
            _destination = new Rectangle((int)topLeft.X, (int)topLeft.Y, width, sprite.SourceRect.Height);
        }

        public void Draw(SpriteBatch sb)
        {
            // This overload has no origin, so the top-left corner really is the top-left; the
            // sprite's Color is read at each draw.
            sb.Draw(_sprite.Texture, _destination, _sprite.SourceRect, _sprite.Color);
        }
    }
}
