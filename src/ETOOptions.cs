/*
 * Flag values for ExtTextOut's options. The Flags attribute lets them be combined with bitwise or.
 */
using System;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// fuOptions flags of ExtTextOut.
    /// </summary>
    [Flags]
    public enum ETOOptions : uint
    {
        ETO_OPAQUE = 0x0002,
        ETO_CLIPPED = 0x0004,
        ETO_GLYPH_INDEX = 0x0010,
        ETO_RTLREADING = 0x0080,
        ETO_IGNORELANGUAGE = 0x1000
    }
}
