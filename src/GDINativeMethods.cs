/*
 * Declares platform calls into gdi32, user32 and kernel32 for fonts, text output, paths, pens,
 * brushes, DIB sections, alpha blending and clipping. It also holds the matching Win32 flag
 * values, a helper that builds a uniform scale transform, a shared list of font names, and a
 * comparer that orders names of the form "WxH" by width. Handles from the Create functions are GDI
 * objects that the caller releases with DeleteObject, or with DeleteDC for a device context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Welvanix.DisplayLink.Graphics.Templates
{
	public static class GDINativeMethods
	{
		/// <summary>
		/// A process-wide mutable list reached through the static class. This class only declares
		/// it, so its contents are whatever other code adds.
		/// </summary>
		public static List<string> DisplayLinkFonts = new List<string>();

		#region Implementation

		/// <summary>
		/// Returns a font handle, or zero on failure. The font must be selected into a device
		/// context to take effect and deleted once it has been deselected.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateFont(
			int nHeight,
			int nWidth,
			int nEscapement,
			int nOrientation,
			int fnWeight,
			uint fdwItalic,
			uint fdwUnderline,
			uint fdwStrikeOut,
			uint fdwCharSet,
			uint fdwOutputPrecision,
			uint fdwClipPrecision,
			FontQuality fdwQuality,
			uint fdwPitchAndFamily,
			string lpszFace);

		/// <summary>
		/// Returns the object that was selected before. Reselecting that object before deleting the
		/// new one keeps a handle from being deleted while still selected.
		/// </summary>
		[DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// CharSet.Unicode binds the wide-character entry point. A count of -1 tells DrawText the
		/// string is null-terminated.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int DrawText(IntPtr hdc, String lpchText, int nCount, ref RECT lpRect, uint uFormat);

		/// <summary>
		/// No CharSet is given, so the StringBuilder is marshalled with the default ANSI setting,
		/// unlike DrawText above.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int DrawTextEx(IntPtr hdc, StringBuilder lpchText, int cchText, ref RECT lprc, uint dwDTFormat, ref DRAWTEXTPARAMS lpDTParams);

		/// <summary>
		/// cbCount is a character count, and lpDx may be null to use the font's default spacing.
		/// </summary>
		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
		public static extern bool ExtTextOut(IntPtr hdc, int X, int Y, ETOOptions fuOptions, [In] ref RECT lprc, [In, MarshalAs(UnmanagedType.LPWStr)] String lpString, uint cbCount, [In] int[] lpDx);

		/// <summary>
		/// crColor is a COLORREF laid out as 0x00BBGGRR, so pure red is 0x000000FF.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern uint SetTextColor(IntPtr hdc, int crColor);

		/// <summary>
		/// Takes the TRANSPARENT or OPAQUE values declared below.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern int SetBkMode(IntPtr hdc, int iBkMode);

		[DllImport("gdi32.dll")]
		public static extern uint SetTextAlign(IntPtr hdc, uint fMode);

		[DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
		public static extern bool GetTextExtentPoint32(IntPtr hdc, String lpString, int cbString, out SIZE lpSize);

		[DllImport("gdi32.dll")]
		public static extern int GetMapMode(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern int SetMapMode(IntPtr hdc, int fnMapMode);

		[DllImport("gdi32.dll")]
		public static extern uint SetBkColor(IntPtr hdc, int crColor);

		/// <summary>
		/// GDI applies a world transform only after SetGraphicsMode has put the context into
		/// advanced mode.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern bool SetWorldTransform(IntPtr hdc, [In] ref XFORM lpXform);

		/// <summary>
		/// Only the diagonal is set, and the other fields stay zero, so the result scales uniformly
		/// about the origin with no rotation or offset. A value of 2.0 doubles every coordinate.
		/// </summary>
		public static XFORM GetScaleXForm(float scaleValue)
		{
			XFORM result = new XFORM();
			result.eM11 = scaleValue;
			result.eM22 = scaleValue;
			return result;
		}

		[DllImport("gdi32.dll")]
		public static extern int SetGraphicsMode(IntPtr hdc, GraphicsMode iMode);

		/// <summary>
		/// A callback returns nonzero to continue the enumeration. The delegate instance must stay
		/// referenced until EnumFontFamiliesEx returns.
		/// </summary>
		public delegate int EnumFontExDelegate(ref ENUMLOGFONTEX lpelfe, IntPtr lpntme, int FontType, IntPtr lParam);

		[DllImport("gdi32.dll")]
		public static extern int EnumFontFamiliesEx(IntPtr hdc, [In] IntPtr lpLogfont, EnumFontExDelegate lpEnumFontFamExProc, IntPtr lParam, UInt32 dwFlags);

		/// <summary>
		/// BeginPath and EndPath bracket the drawing calls that record a path. FillPath,
		/// StrokePath, StrokeAndFillPath and WidenPath then act on the recorded path.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern Boolean BeginPath(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean EndPath(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean FillPath(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean StrokeAndFillPath(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean StrokePath(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean WidenPath(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean SetMiterLimit(
			IntPtr hdc,
			float eNewLimit,
			IntPtr peOldLimit);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreatePen(
			PenStyle fnPenStyle,
			int nWidth,
			UInt32 crColor);

		[DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr ExtCreatePen(
			UInt32 dwPenStyle,
			UInt32 dwWidth,
			[In] ref LOGBRUSH lplb,
			UInt32 dwStyleCount,
			UInt32[] lpStyle);

		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateSolidBrush(UInt32 crColor);

		/// <summary>
		/// Passing nSize 0 with null arrays returns the number of points, so callers can size the
		/// arrays before a second call.
		/// </summary>
		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern int GetPath(IntPtr hdc, [Out] POINT[] lpPoints, [Out] Byte[] lpTypes, int nSize);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern int GetLastError();

		[DllImport("gdi32.dll")]
		public static extern Boolean PolyDraw(IntPtr hdc, POINT[] lppt, Byte[] lpbTypes, int cCount);

		/// <summary>
		/// ppvBits receives a pointer to pixel memory that belongs to the returned bitmap.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateDIBSection(IntPtr hdc, [In] ref BITMAPINFO pbmi, UInt32 pila, out IntPtr ppvBits, IntPtr hSection, UInt32 dwOffset);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

		[DllImport("gdi32.dll")]
		public static extern Boolean DeleteDC(IntPtr hdc);

		/// <summary>
		/// Bound to GdiAlphaBlend in gdi32. With AC_SRC_ALPHA in the blend function, the source
		/// pixels must already be premultiplied by alpha.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "GdiAlphaBlend", SetLastError = true)]
		public static extern bool AlphaBlend(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest, IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, BLENDFUNCTION blendFunction);

		/// <summary>
		/// Passing a zero region handle removes the clipping region.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern int SelectClipRgn(IntPtr hdc, IntPtr hrgn);

		/// <summary>
		/// The right and bottom edges are excluded from the region.
		/// </summary>
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);

		#endregion

		/// <summary>
		/// Flags for DrawText, combined with bitwise OR. DT_TOP and DT_LEFT are zero, so they are
		/// the defaults when no vertical or horizontal flag is set.
		/// </summary>
		public const int DT_TOP = 0x00000000;
		public const int DT_LEFT = 0x00000000;
		public const int DT_CENTER = 0x00000001;
		public const int DT_RIGHT = 0x00000002;
		public const int DT_VCENTER = 0x00000004;
		public const int DT_BOTTOM = 0x00000008;
		public const int DT_WORDBREAK = 0x00000010;
		public const int DT_SINGLELINE = 0x00000020;
		public const int DT_EXPANDTABS = 0x00000040;
		public const int DT_TABSTOP = 0x00000080;
		public const int DT_NOCLIP = 0x00000100;
		public const int DT_EXTERNALLEADING = 0x00000200;
		public const int DT_CALCRECT = 0x00000400;
		public const int DT_NOPREFIX = 0x00000800;
		public const int DT_INTERNAL = 0x00001000;

		public const int DT_EDITCONTROL = 0x00002000;
		public const int DT_PATH_ELLIPSIS = 0x00004000;
		public const int DT_END_ELLIPSIS = 0x00008000;
		public const int DT_MODIFYSTRING = 0x00010000;
		public const int DT_RTLREADING = 0x00020000;
		public const int DT_WORD_ELLIPSIS = 0x00040000;
		public const int DT_NOFULLWIDTHCHARBREAK = 0x00080000;
		public const int DT_HIDEPREFIX = 0x00100000;
		public const int DT_PREFIXONLY = 0x00200000;

		public const int TRANSPARENT = 1;
		public const int OPAQUE = 2;

		/// <summary>
		/// Values for the BlendOp and AlphaFormat fields of BLENDFUNCTION.
		/// </summary>
		public const byte AC_SRC_OVER = 0;
		public const byte AC_SRC_ALPHA = 1;

		/// <summary>
		/// Flags for UpdateLayeredWindow.
		/// </summary>
		public const int ULW_COLORKEY = 0x00000001;
		public const int ULW_OPAQUE = 0x00000004;
		public const int ULW_ALPHA = 0x00000002;

		//
		// Text Alignment Options
		//
		public const int TA_NOUPDATECP = 0;
		/// <summary>
		/// Values for SetTextAlign. One value from each group is combined with OR.
		/// </summary>
		public const int TA_UPDATECP = 1;

		public const int TA_LEFT = 0;
		public const int TA_RIGHT = 2;
		public const int TA_CENTER = 6;

		public const int TA_TOP = 0;
		public const int TA_BOTTOM = 8;
		public const int TA_BASELINE = 24;
		public const int TA_RTLREADING = 256;
		/// <summary>
		/// Sums to 24 + 6 + 1 + 256 = 287 and covers every alignment bit.
		/// </summary>
		public const int TA_MASK = (TA_BASELINE + TA_CENTER + TA_UPDATECP + TA_RTLREADING);

		/// <summary>
		/// The vertical-text names reuse the horizontal values, since the axes are swapped for
		/// vertical fonts.
		/// </summary>
		public const int VTA_BASELINE = TA_BASELINE;
		public const int VTA_LEFT = TA_BOTTOM;
		public const int VTA_RIGHT = TA_TOP;
		public const int VTA_CENTER = TA_CENTER;
		public const int VTA_BOTTOM = TA_RIGHT;
		public const int VTA_TOP = TA_LEFT;

        public class FontComparer : IComparer<string>
        {
            #region IComparer<string> Members

            /// <summary>
            /// Orders names only by the digits before 'x': "A 5x7" sorts before "B 7x9", and equal
            /// widths compare as 0 whatever the heights. A name with no match or no width digits
            /// yields an empty group, and Convert.ToInt32 then throws FormatException.
            /// </summary>
            public int Compare(string x, string y)
            {
                Regex regEx = new Regex(@"\w*\s*(?<Width>\d*)x(?<Height>\d*)\w*", RegexOptions.Compiled);
                int xWidth = System.Convert.ToInt32(regEx.Match(x).Groups["Width"].Value);

                Regex regEx2 = new Regex(@"\w*\s*(?<Width>\d*)x(?<Height>\d*)\w*", RegexOptions.Compiled);
                int yWidth = System.Convert.ToInt32(regEx2.Match(y).Groups["Width"].Value);

                if (xWidth < yWidth)
                    return -1;
                else if (xWidth > yWidth)
                    return 1;
                else
                    return 0;	// Must be the same
            }

            #endregion
        }
    }
}
