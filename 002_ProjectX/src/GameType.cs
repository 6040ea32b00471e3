/*
 * The three match modes the game can be played in.
 */
namespace ProjectX
{
    public enum GameType
    {
        Deathmatch,
        TeamDeathmatch,
        CaptureTheFlag
    }
}
