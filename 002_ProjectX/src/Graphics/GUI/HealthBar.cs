/*
 * Draws a horizontal bar from a 45×8 white texture made once. Its width is cut in proportion to
 * Current/Max and it is tinted from red to lime green; the colour is worked out again only when
 * Current changes.
 */
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics.GUI
{
    /// <summary>
    /// Health bar drawer.
    /// </summary>
    public sealed class HealthBar
    {
        #region Private instance fields.

        readonly int height = 8;
        readonly int width = 45;
        readonly Vector2 origin;

        int progressWidth;

        float Last;
        readonly Texture2D texture;
        Color CurrentColor = Color.White;

        #endregion

        #region Constructors.

        public HealthBar()
        {
            texture = DrawingHelper.CreateRectangleTexture(GlobalShare.GraphicsDevice, width, height, Color.White);
            origin = new Vector2(width / 2, height / 2);
        }

        #endregion

        #region Drawing methods.

        /// <summary>
        /// For example, Current 60 of Max 100 gives (60/100)·45 = 27 pixels. The colour blend
        /// divides Current by 100 whatever Max is, and Max has to be non-zero for the width to be a
        /// number.
        /// </summary>
        public void Draw(SpriteBatch sb, Vector2 Position, float Max, float Current)
        {            
            var num = (Current / Max) * width;

            progressWidth = (int)num;

            if (Current != Last)
            {
                CurrentColor = Color.Lerp(Color.Red, Color.LimeGreen, Current / 100.0f);
                Last = Current;
            }        
            
            sb.Draw(texture, new Rectangle((int)Position.X, (int)Position.Y, progressWidth, height), null, CurrentColor, 0, origin, SpriteEffects.None, .2f);
        }

        #endregion
    }
}
