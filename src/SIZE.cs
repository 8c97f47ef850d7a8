using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    //typedef struct tagSIZE {
    //  LONG cx;
    //  LONG cy;
    //} SIZE;
    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int cx;
        public int cy;
    }
}
