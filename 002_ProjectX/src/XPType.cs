/*
 * Four XP kinds: kill, flag capture, base defense and match win.
 */
namespace ProjectX
{
    public enum XPType
    {
        Kill,
        FlagCapture,
        BaseDefense,
        MatchWin,
    }
}
