/*
 * Three spawn stages, declared as Waiting, Ready, then Requested.
 */
using Microsoft.Xna.Framework;

namespace ProjectX.Graphics.GUI
{
    public enum SpawnState
    {
        Waiting,
        Ready,
        Requested
    }
}
