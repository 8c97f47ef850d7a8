using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    //typedef struct tagDRAWTEXTPARAMS {
    //  UINT cbSize;
    //  int  iTabLength;
    //  int  iLeftMargin;
    //  int  iRightMargin;
    //  UINT uiLengthDrawn;
    //} DRAWTEXTPARAMS;
    [StructLayout(LayoutKind.Sequential)]
    public struct DRAWTEXTPARAMS
    {
        public uint cbSize;
        public int iTabLength;
        public int iLeftMargin;
        public int iRightMargin;
        public uint uiLengthDrawn;
    }
}
