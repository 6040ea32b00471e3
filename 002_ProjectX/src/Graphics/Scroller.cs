/*
 * Holds a sprite together with its velocity as plain public fields.
 */
using Discord.Graphics;
using Microsoft.Xna.Framework;

namespace ProjectX.Graphics
{
    public class Scroller
    {
        public Sprite Sprite;
        public Vector2 Velocity;
    }
}
