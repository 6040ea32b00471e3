/*
 * Flag states and team identifiers, both stored as bytes.
 */
namespace ProjectX
{
    public enum FlagState : byte
    {
        Flying = 0x00,
        EnRoute = 0x01,
        Dropped = 0x02,
        /// <summary>
        /// Values skip 0x03, so MovingToBase is 0x04.
        /// </summary>
        MovingToBase = 0x04,
        Transitioning = 0x05
    }

    public enum Team : byte
    {
        None = 0x00,
        Red = 0x01,
        Green = 0x02
    }
}
