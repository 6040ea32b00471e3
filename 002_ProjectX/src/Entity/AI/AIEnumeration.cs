/*
 * AI behaviour states, bot difficulty levels and bot personality types.
 */
namespace ProjectX.Entity.AI
{
    /// <summary>
    /// Byte-backed, sixteen states numbered 0x00 to 0x0F.
    /// </summary>
    public enum AIState : byte
    {
        None = 0x00,
        Wondering = 0x01,
        Chase = 0x02,
        WalkTo = 0x03,
        Agressive = 0x04,
        Defensive = 0x05,
        Follower = 0x06,
        Stealthy = 0x07,
        FindCover = 0x08,
        Reloading = 0x09,
        InCover = 0x0A,
        GetFlag = 0x0B,
        TakeFlagHome = 0x0C,
        GetFlagBack = 0x0D,
        GetPack = 0x0E,
        Combat = 0x0F
    }

    /// <summary>
    /// Difficulty levels; random is listed alongside the three fixed ones.
    /// </summary>
    public enum botSkill
    {
        easy,
        medium,
        hard,
        random
    }

    public enum AIType
    {
        Aggressive,
        Defensive,
        Hunter,
        Follower,
        Leader
    }
}
