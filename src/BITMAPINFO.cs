using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// Native BITMAPINFO for 32 bpp BI_RGB bitmaps, which have no colour table after the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFO
    {
        public BITMAPINFOHEADER bmiHeader;
    }
}
