/*
 * Holds the drawing resources shared across the game and small helpers that draw with them:
 * brushes, a one-pixel white texture, a controller-button sprite font and six rank sprites. The
 * reference fields stay null until Load runs with a graphics device and pulls the content from
 * GlobalShare.SharedContent, so Load has to come before DrawRectangle, DrawRank, GetButtonWidth or
 * DrawButton. Button helpers turn a Buttons value into one glyph via GetButtonChar, measure or
 * draw it through the single static Buttonbuilder, then empty it again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Discord;
using Discord.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
namespace ProjectX
{
    public static class GraphicUtil
    {
        /// <summary>
        /// Created when the type initializes; Load later passes each brush the graphics device.
        /// </summary>
        public static CircleBrush CircleBrush5 = new CircleBrush(5,Color.White,Color.Black);
        public static CircleBrush CircleBrush10 = new CircleBrush(10,Color.White,Color.Black);
        public static LineBrush LineBrush1 = new LineBrush(1,Color.White);
        public static LineBrush LineBrush2 = new LineBrush(6, Color.White);
        public static RectangleDrawer RectangleDrawer;
        public static Texture2D WhitePixel;
        public static SpriteFont FontButtons;

        public static Sprite Rank0;
        public static Sprite Rank1;
        public static Sprite Rank2;
        public static Sprite Rank3;
        public static Sprite Rank4;
        public static Sprite Rank5;

        /// <summary>
        /// Reused by GetButtonWidth and DrawButton so one-character measurements and draws need no
        /// new string each call; both leave it empty when they finish.
        /// </summary>
        public static StringBuilder Buttonbuilder = new StringBuilder();
        /// <summary>
        /// When Alpha is 0 the result is fully transparent black, whatever the blend state.
        /// </summary>
        public static Color GetAlpha(this Color c, float Alpha)
        {
            if (Alpha == 0)
                return new Color(0, 0, 0, 0);
            // Under AlphaBlend the colour is premultiplied: it is rebuilt with an opaque alpha,
            // then all four channels are scaled, so red at 0.5 comes out at about (127, 0, 0,
            // 127). With any other blend state only the A channel is replaced.
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                Color c2 = new Color(c.R, c.G, c.B) * Alpha;
                return c2;
            }
            else
            {
                // Maps 0..1 onto a byte: 0.5 gives 127.5, which the cast truncates to 127.
                byte a = (byte)((Alpha / 1) * 255);
                c.A = a;
                return c;
            }
        }
        public static Color GetAlpha(this Color c, byte Alpha)
        {
            if (Alpha == 0)
                return new Color(0, 0, 0, 0);
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                // The byte is turned into a 0..1 factor first, so 128 scales each channel by about
                // 0.502.
                Color c2 = new Color(c.R, c.G, c.B) * ((float)Alpha / 255);
                return c2;
            }
            else
            {
                c.A = Alpha;
                return c;
            }          
        }
        public static Color GetAlpha(this Color c, int Alpha)
        {
            if (Alpha == 0)
                return new Color(0, 0, 0, 0);
            if (GlobalShare.GraphicsDevice.BlendState == BlendState.AlphaBlend)
            {
                Color c2 = new Color(c.R, c.G, c.B) * ((float)Alpha / 255);
                return c2;
            }
            else
            {
                // Only the low byte of the int is kept, so values are meant to be in 0..255.
                c.A = (byte)Alpha;
                return c;
            }
        }
        public static void DrawRank(SpriteBatch sb, Vector2 position, int rank)
        {
            // Integer division picks the sprite by tens: rank 37 gives 3 and draws Rank3, ranks 0
            // to 9 draw Rank0, and 60 or above matches no case and draws nothing.
            int tens = rank / 10; 
            switch (tens)
            {

                case 0:
                    Rank0.Draw(sb, position, Color.White * 1, 0);
                    break;
                case 1:
                    Rank1.Draw(sb, position, Color.White * 1, 0);
                    break;
                case 2:
                    Rank2.Draw(sb, position, Color.White * 1, 0);
                    break;
                case 3:
                    Rank3.Draw(sb, position, Color.White * 1, 0);
                    break;
                case 4:
                    Rank4.Draw(sb, position, Color.White * 1, 0);
                    break;
                case 5:
                    Rank5.Draw(sb, position, Color.White * 1, 0);
                    break;
                    
            }
        }
            
        public static void DrawRectangle(SpriteBatch spriteBatch, Rectangle rect, Color c)
        {
            // Stretches the 1x1 WhitePixel over the rectangle and tints it with c.
            spriteBatch.Draw(WhitePixel, rect, null, c);
        }
        /// <summary>
        /// Returns the measured size of the button glyph, height as well as width, in unscaled font
        /// units.
        /// </summary>
        public static Vector2 GetButtonWidth(Buttons button)
        {
            Buttonbuilder.Clear();
            char s7 = GetButtonChar(button);            
            Buttonbuilder.Append(s7);
            Vector2 width = FontButtons.MeasureString(Buttonbuilder);
            Buttonbuilder.Remove(0, Buttonbuilder.Length);
            return width;
        }
        public static char GetButtonChar(Buttons button)
        {
            // Buttons not listed below keep this default character.
            char c = '!';
            switch (button)
            {
                case Buttons.X:
                    c = '&';
                    break;
                case Buttons.Y:
                    c = '(';
                    break;
                case Buttons.A:
                    c = '\'';
                    break;
                case Buttons.B:
                    c = ')';
                    break;
                case Buttons.LeftStick:
                    c = ' ';
                    break;
            }
            return c;
        }
        public static void DrawButton(SpriteBatch sb, Vector2 position, Buttons button, float scale, Color color)
        {
            Buttonbuilder.Clear();
            char s7 = GetButtonChar(button);
            Buttonbuilder.Append(s7);
            if (Buttonbuilder == null || Buttonbuilder.Length == 0)
                return;
            // Half the measured glyph size becomes the origin, so the glyph is centred on position
            // and scale grows it around that centre.
            Vector2 origin = FontButtons.MeasureString(Buttonbuilder);
            origin /= 2f;
            sb.DrawString(FontButtons, Buttonbuilder, position, color, 0, origin, scale, SpriteEffects.None, 0);
            Buttonbuilder.Remove(0, Buttonbuilder.Length);
        }
        public static void DrawButton(SpriteBatch sb, Vector2 position, Buttons button, float scale)
        {
            DrawButton(sb, position, button, scale, Color.White);
        }
        /// <summary>
        /// The rank sprites are loaded in the same order DrawRank picks them by tens.
        /// </summary>
        public static void Load(GraphicsDevice gd)
        {
            CircleBrush5.Load(gd);
            CircleBrush10.Load(gd);
            LineBrush1.Load(gd);
            LineBrush2.Load(gd);
            RectangleDrawer = new RectangleDrawer(gd);
            WhitePixel = GlobalShare.SharedContent.Load<Texture2D>("Textures/misc/whitePixel");
            FontButtons = GlobalShare.SharedContent.Load<SpriteFont>(@"Textures/HUD/xboxControllerSpriteFont");
            Rank0 = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "r0x30");
            Rank1 = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "r1x30");
            Rank2 = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "r2x30");
            Rank3 = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "r3x30");
            Rank4 = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "r4x30");
            Rank5 = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "r5x30");

        }

    }
}
