/*
 * Whether a world runs single-player, multiplayer, or in debug mode.
 */
namespace ProjectX
{
    public enum WorldType
    {
        SinglePlayer,
        MultiPlayer,
        Debug
    }
}
