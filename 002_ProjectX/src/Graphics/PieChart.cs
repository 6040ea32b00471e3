using System;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.ScreenManagment.Screens;

namespace ProjectX.Graphics
{
    /// <summary>
    /// The Stats screen's class-time chart: a disc split into striker, grunt and destroyer
    /// slices by the screen's eased hours, drawn into the screen's open sprite batch. With no
    /// time played it is an empty grey disc.
    /// </summary>
    public class PieChart
    {
        const int Radius = 60;
        public Vector2 position;
        readonly Game _game;
        readonly StatsScreen _owner;
        Texture2D _pixel;

        public PieChart(Game game, StatsScreen owner)
        {
            _game = game;
            _owner = owner;
        }

        public void LoadContent(ContentManager content)
        {
            _pixel = DrawingHelper.CreateRectangleTexture(_game.GraphicsDevice, 1, 1, Color.White);
        }

        public void Draw(SpriteBatch sb)
        {
            float total = _owner._lHStricker + _owner._lHSoldier + _owner._lHDest;
            float strikerEnd = total > 0 ? _owner._lHStricker / total : 0;
            float gruntEnd = total > 0 ? strikerEnd + _owner._lHSoldier / total : 0;
            for (int degree = 0; degree < 360; degree++)
            {
                float share = degree / 360f;
                Color color = total <= 0 ? Color.DimGray
                    : share < strikerEnd ? ColorScheme.RedTeamColor
                    : share < gruntEnd ? ColorScheme.GreenTeamColor
                    : Color.SlateGray;
                float angle = MathHelper.ToRadians(degree - 90);
                sb.Draw(_pixel, position, null, color, angle, new Vector2(0, 0.5f), new Vector2(Radius, 2.2f),
                    SpriteEffects.None, 0);
            }
        }
    }
}
