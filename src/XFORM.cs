using System.Runtime.InteropServices;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    //typedef struct tagXFORM {
    //  FLOAT eM11;
    //  FLOAT eM12;
    //  FLOAT eM21;
    //  FLOAT eM22;
    //  FLOAT eDx;
    //  FLOAT eDy;
    //} XFORM;
    [StructLayout(LayoutKind.Sequential)]
    public struct XFORM
    {
        public float eM11;
        public float eM12;
        public float eM21;
        public float eM22;
        public float eDx;
        public float eDy;
    }
}
