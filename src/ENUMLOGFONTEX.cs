using System.Runtime.InteropServices;
using System.Text;

namespace Welvanix.DisplayLink.Graphics.Templates
{
	/// <summary>
	/// Field order and the fixed 64-character full name and 32-character strings define the native
	/// layout read in the font enumeration callback. Changing either shifts every field after it.
	/// </summary>
	public struct ENUMLOGFONTEX
	{
		const int LF_FACESIZE = 32;
		const int LF_FULLFACESIZE = 64;

		public LOGFONT elfLogFont;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FULLFACESIZE)]
		public string elfFullName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
		public string elfStyle;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
		public string elfScript;

        /// <summary>
        /// Reports only the full face name.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("ENUMLOGFONTEX");
            str.AppendFormat("   elfFullName: {0}\n", elfFullName);
            return str.ToString();
        }
	}
}
