/*
 * Bit flags for hotkey modifiers, combined with |; for example, Ctrl|Shift is 6.
 */
using System;

namespace LANTAVO.Desktop.Core
{
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        NoRepeat = 16384,
        Shift = 4,
        Win = 8
    }
}
