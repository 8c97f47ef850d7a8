/*
 * Serves as the abstract base for items placed on a display template, with position and size used
 * for layout, a Draw method each subclass implements, and the standard dispose pattern.
 */
using System;
using System.Drawing;
using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    [Serializable]
    public abstract class TemplateItem : IDisposable
    {
        private int height;
        private bool isDisposed;
        private int width;

        /// <summary>
        /// Each concrete item renders itself onto the given surface, using the data router as its
        /// data source.
        /// </summary>
        public abstract void Draw(System.Drawing.Graphics g, IDataRouter dataRouter);

        [System.ComponentModel.Category("Layout")]
        public virtual Int32 Left { get; set; }

        [System.ComponentModel.Category("Layout")]
        public Int32 Top { get; set; }

        [System.ComponentModel.Category("Layout")]
        public virtual Int32 Width
        {
            get { return width; }
            set { width = value; }
        }

        [System.ComponentModel.Category("Layout")]
        public virtual Int32 Height
        {
            get { return height; }
            set { height = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public bool EditMode { get; set; }

        [System.ComponentModel.Browsable(false)]
        public bool Locked { get; set; }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because Dispose(true) has already run, so Dispose(false)
            // is not called later.
            GC.SuppressFinalize(this);
        }

        internal virtual void DrawBoundingBox(System.Drawing.Graphics g, int zoomFactor, Pen pen)
        {
            // The origin is moved one unit up and left before scaling, so Left 10, Top 5 at zoom 2
            // gives x 18, y 8.
            g.DrawRectangle(pen, new Rectangle(
                    (Left - 1) * zoomFactor, (Top - 1) * zoomFactor, Width * zoomFactor, Height * zoomFactor));
        }

        ~TemplateItem()
        {
            Dispose(false);
        }

        /// <summary>
        /// This only sets isDisposed on the first call; subclasses override it to release their own
        /// resources.
        /// </summary>
        protected virtual void Dispose(Boolean isDisposing)
        {
            if (!isDisposed)
            {
                isDisposed = true;
            }
        }
    }
}
