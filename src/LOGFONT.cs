using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// Native LOGFONT layout, as embedded at the start of ENUMLOGFONTEX: five LONGs, eight BYTEs
    /// and a 32-character face name.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LOGFONT
    {
        const int LF_FACESIZE = 32;

        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
        public string lfFaceName;
    }
}
