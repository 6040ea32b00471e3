using System;
namespace ProjectX.Graphics
{
    /// <summary>
    /// Parallax is 9, which sets the same bit as Scroller plus its own bit of 8.
    /// </summary>
    [Flags]
    public enum BackLayerType
    {
        None = 0,
        Scroller = 1,
        ScrollerB = 2,
        Center = 4,
        Parallax = 9
    }
}
