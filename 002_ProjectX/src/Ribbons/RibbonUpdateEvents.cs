/*
 * Ribbon update events as single-bit flags that combine; Kill with Capture gives 0x06.
 */
using System;

namespace ProjectX.Ribbons
{
    [Flags]
    public enum RibbonUpdateEvents
    {
        None = 0x00,
        Death = 0x01,
        Kill = 0x02,
        Capture = 0x04,
        Defend = 0x08,
        EndGame = 0x10
    }
}
