using System.Drawing;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    public static class RectangleFExtensions
    {
        /// <summary>
        /// A copy moved by x and y, with its size kept.
        /// </summary>
        public static RectangleF OffsetNew(this RectangleF rect, float x, float y)
        {
            return new RectangleF(rect.X + x, rect.Y + y, rect.Width, rect.Height);
        }
    }
}
