using System;
using System.Drawing;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// Base of the image items. Both bitmaps are caches rebuilt on draw, so they are not
    /// serialized.
    /// </summary>
    [Serializable]
    public abstract class GraphicTemplateItem : TemplateItem
    {
        /// <summary>
        /// The source bitmap last drawn. It is not owned by the item.
        /// </summary>
        [NonSerialized]
        protected Bitmap graphic;

        /// <summary>
        /// The scaled copy of graphic, owned by the item.
        /// </summary>
        [NonSerialized]
        protected Bitmap transGraphic;

        protected bool isDisposed;
    }
}
