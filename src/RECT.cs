using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    //typedef struct tagRECT {
    //  LONG left;
    //  LONG top;
    //  LONG right;
    //  LONG bottom;
    //} RECT;
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public RECT(int left, int top, int right, int bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public int left;
        public int top;
        public int right;
        public int bottom;

        public int width => right - left;

        public int height => bottom - top;

        /// <summary>
        /// A copy moved by x and y, with its size kept.
        /// </summary>
        public RECT OffsetNew(int x, int y)
        {
            return new RECT(left + x, top + y, right + x, bottom + y);
        }
    }
}
