using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    //typedef struct tagPOINT {
    //  LONG x;
    //  LONG y;
    //} POINT;
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }
}
