/*
 * Anything with a 2D position that Cue.Play measures distance and pan from.
 */
using Microsoft.Xna.Framework;

namespace ProjectX.Audio
{
    public interface IAudioEmitter
    {
        Vector2 Position { get; }
    }
}
