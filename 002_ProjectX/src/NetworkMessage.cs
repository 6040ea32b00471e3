/*
 * Flag packet kinds, whose default is Pickup rather than none, and a position, velocity and aim
 * snapshot.
 */
using Microsoft.Xna.Framework;

namespace ProjectX
{
    public enum FlagPacketTypes : byte
    {
        Pickup,
        Drop,
        Return,
        Score,
        none
    }

    public struct NetworkState
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Aim;
    }
}
