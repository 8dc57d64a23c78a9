/*
 * Flags for pressed mouse buttons. Values combine, so Left plus Right gives 3.
 */
using System;

namespace WpfChart
{
    [FlagsAttribute]
    public enum MouseButtonsPressed 
    { 
        LeftButton = 0x1,
        RightButton = 0x2,
        MiddleButton = 0x4
    }
}
