/*
 * Win32 window class style flags stored as a uint bitmask.
 */
using System;

namespace Jaltalia.Windows.Forms.Runtime.InteropServices
{
    /// <summary>
    /// Values are single bits that combine with OR; for example CS_VREDRAW | CS_HREDRAW gives
    /// 0x0003.
    /// </summary>
    [Flags]
    internal enum WindowClassStyles : uint
    {
        CS_VREDRAW = 0x0001,
        CS_HREDRAW = 0x0002,
        CS_KEYCVTWINDOW = 0x0004,
        CS_DBLCLKS = 0x0008,
        CS_OWNDC = 0x0020,
        CS_CLASSDC = 0x0040,
        CS_PARENTDC = 0x0080,
        CS_NOKEYCVT = 0x0100,
        CS_NOCLOSE = 0x0200,
        CS_SAVEBITS = 0x0800,
        CS_BYTEALIGNCLIENT = 0x1000,
        CS_BYTEALIGNWINDOW = 0x2000,
        CS_GLOBALCLASS = 0x4000,
        CS_IME = 0x00010000
    }
}
