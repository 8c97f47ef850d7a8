using System;
using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    //typedef struct tagLOGBRUSH {
    //  UINT      lbStyle;
    //  COLORREF  lbColor;
    //  ULONG_PTR lbHatch;
    //} LOGBRUSH;
    [StructLayout(LayoutKind.Sequential)]
    public struct LOGBRUSH
    {
        public uint lbStyle;
        public uint lbColor;
        public IntPtr lbHatch;
    }
}
