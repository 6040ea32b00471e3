using System;
namespace ProjectX.Graphics
{
    /// <summary>
    /// Parallax has its own bit of 8, so it can be combined with Scroller.
    /// </summary>
    [Flags]
    public enum BackLayerType
    {
        None = 0,
        Scroller = 1,
        ScrollerB = 2,
        Center = 4,
        Parallax = 8
    }
}
