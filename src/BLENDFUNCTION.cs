namespace Welvanix.DisplayLink.Graphics.Templates
{
    //   typedef struct _BLENDFUNCTION {
    //  BYTE BlendOp;
    //  BYTE BlendFlags;
    //  BYTE SourceConstantAlpha;
    //  BYTE AlphaFormat;
    //}BLENDFUNCTION, *PBLENDFUNCTION;
    public struct BLENDFUNCTION
    {
        /// <summary>
        /// Field order mirrors the native struct, which is passed to AlphaBlend by value. A common
        /// setup is AC_SRC_OVER, 0, 255, AC_SRC_ALPHA.
        /// </summary>
        public BLENDFUNCTION(byte op, byte flags, byte alpha, byte format)
        {
            this.BlendOp = op;
            this.BlendFlags = flags;
            this.SourceConstantAlpha = alpha;
            this.AlphaFormat = format;
        }

        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
}
