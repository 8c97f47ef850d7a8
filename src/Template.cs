using Welvanix.DisplayLink.Interfaces.DataRouter;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// This Renders and Overlay Template object
    /// </summary>
    [Serializable]
    public class Template : IDisposable
    {
        #region imports for bitblt

        /// <summary>
        /// These are the values for BLENDFUNCTION's BlendOp and AlphaFormat fields.
        /// </summary>
        private const byte AC_SRC_OVER = 0x00;
        private const byte AC_SRC_ALPHA = 0x01;

        /// <summary>
        /// These are the GDI ternary raster-operation codes passed as BitBlt's dwRop argument.
        /// </summary>
        private enum TernaryRasterOperations : uint
        {
            /// <summary>dest = source</summary>
            SRCCOPY = 0x00CC0020,
            /// <summary>dest = source OR dest</summary>
            SRCPAINT = 0x00EE0086,
            /// <summary>dest = source AND dest</summary>
            SRCAND = 0x008800C6,
            /// <summary>dest = source XOR dest</summary>
            SRCINVERT = 0x00660046,
            /// <summary>dest = source AND (NOT dest)</summary>
            SRCERASE = 0x00440328,
            /// <summary>dest = (NOT source)</summary>
            NOTSRCCOPY = 0x00330008,
            /// <summary>dest = (NOT src) AND (NOT dest)</summary>
            NOTSRCERASE = 0x001100A6,
            /// <summary>dest = (source AND pattern)</summary>
            MERGECOPY = 0x00C000CA,
            /// <summary>dest = (NOT source) OR dest</summary>
            MERGEPAINT = 0x00BB0226,
            /// <summary>dest = pattern</summary>
            PATCOPY = 0x00F00021,
            /// <summary>dest = DPSnoo</summary>
            PATPAINT = 0x00FB0A09,
            /// <summary>dest = pattern XOR dest</summary>
            PATINVERT = 0x005A0049,
            /// <summary>dest = (NOT dest)</summary>
            DSTINVERT = 0x00550009,
            /// <summary>dest = BLACK</summary>
            BLACKNESS = 0x00000042,
            /// <summary>dest = WHITE</summary>
            WHITENESS = 0x00FF0062,
        }

        [DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest,
            int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, TernaryRasterOperations dwRop);

        /// <summary>
        /// gdi32 exports this function as GdiAlphaBlend, and the managed name AlphaBlend maps to
        /// it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GdiAlphaBlend")]
        public static extern bool AlphaBlend(IntPtr hdcDest,
                                      int nXOriginDest,
                                      int nYOriginDest,
                                      int nWidthDest,
                                      int nHeightDest,
                                      IntPtr hdcSrc,
                                      int nXOriginSrc,
                                      int nYOriginSrc,
                                      int nWidthSrc,
                                      int nHeightSrc,
                                      BLENDFUNCTION blendFunction);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        #endregion


        [NonSerialized]
        private IDataRouter dataRouter;

        [NonSerialized]
        private bool editMode;

        [NonSerialized]
        private Bitmap frame;

        private int height;
        private bool isDisposed;
        private List<TemplateItem> items;

        [NonSerialized]
        private Rectangle selection;

        private int width;

        /// <summary>
        /// OptionalField lets files written before this field existed still deserialize. For those
        /// files the value stays null.
        /// </summary>
        [OptionalField(VersionAdded = 1)]
        private Bitmap backgroundGraphic;

        [OnDeserializing]
        void SetGraphicToNull(StreamingContext sc)
        {
            // BinaryFormatter calls this before any field is read from the stream. A file that has
            // no backgroundGraphic entry therefore leaves the graphic null, and a file that has
            // one overwrites this null afterwards.
            this.BackgroundGraphic = null;
        }

        //Scaling factor for retina screens
        [NonSerialized]
        private int zoomFactor = 1;

        //Build out undo/redo plumbing
        [NonSerialized]
        private Stack<List<TemplateItem>> UndoItemStates = new Stack<List<TemplateItem>>();

        /// <summary>
        /// Non-serialized fields are not rebuilt by BinaryFormatter, and their initializers do not
        /// run on deserialization. After a load, both stacks and frame are null and zoomFactor is 0
        /// until ResizeTargetBitmap and ResetUndoRedo set them again.
        /// </summary>
        [NonSerialized]
        private Stack<List<TemplateItem>> RedoItemStates = new Stack<List<TemplateItem>>();

        public Template(int width, int height)
        {
            this.width = width;
            this.height = height;
            this.items = new List<TemplateItem>();
            // The two-argument form always starts at zoom 1.
            this.ResizeTargetBitmap(width, height, 1);
        }

        public Template(int width, int height, int zoomFactor)
        {
            this.width = width;
            this.height = height;
            this.zoomFactor = zoomFactor;
            this.items = new List<TemplateItem>();
            this.ResizeTargetBitmap(width, height, zoomFactor);
        }

        /// <summary>
        /// Used only by LoadFromFile(string). This leaves frame null.
        /// </summary>
        private Template()
        {
            this.items = new List<TemplateItem>();
        }

        /// <summary>
        /// Width of template.
        /// </summary>
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        /// <summary>
        /// Height of template.
        /// </summary>
        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        /// <summary>
        /// EditMode flag for items. If set, items are drawn in editmode.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return this.editMode;
            }

            set
            {
                this.editMode = value;
                // Only items already in the list are updated. Items added later keep their own
                // EditMode.
                foreach (TemplateItem item in this.items)
                {
                    item.EditMode = this.editMode;
                }
            }
        }

        /// <summary>
        /// Description of template.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Background color. If color is transparent, no background color is drawn
        /// and the resulting bitmap is transparent.
        /// </summary>
        public Color Background { get; set; }

        /// <summary>
        /// List of embedded template items.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public List<TemplateItem> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Rendering target bitmap.
        /// </summary>
        public Bitmap Frame
        {
            get { return this.frame; }
        }

        /// <summary>
        /// The data router object.
        /// </summary>
        public IDataRouter DataRouter
        {
            get
            {
                return this.dataRouter;
            }

            set
            {
                this.dataRouter = value;
            }
        }

        /// <summary>
        /// Used for drawing selection rectangle
        /// </summary>
        public Rectangle Selection
        {
            get
            {
                return this.selection;
            }

            set
            {
                this.selection = value;
            }
        }

        /// <summary>
        /// Flag
        /// </summary>
        public bool DrawSelectionRectangle { get; set; }

        /// <summary>
        /// Factor that template is multipled by so it displays corrrectly on retina display
        /// </summary>
        public int ZoomFactor
        {
            get { return this.zoomFactor; }
            // Setting the zoom rebuilds frame at the new scale. Setting Width or Height alone does
            // not.
            set { this.zoomFactor = value; this.ResizeTargetBitmap(this.width, this.height, this.zoomFactor); }
        }

        /// <summary>
        /// Optional Background Graphic
        /// </summary>
        public Bitmap BackgroundGraphic
        {
            get { return backgroundGraphic; }
            set { backgroundGraphic = value; }
        }

        /// <summary>
        /// Dispose of template and all resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is skipped because managed resources were already released above.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set a new size and implicitly create new target bitmap.
        /// </summary>
        /// <param name="width">New width</param>
        /// <param name="height">New height</param>
        public void ResizeTargetBitmap(int width, int height, int zoomFactor)
        {
            this.width = width;
            this.height = height;
            this.zoomFactor = zoomFactor;
            this.frame = null;
            // The bitmap is zoomed and premultiplied ARGB. For example, 320x240 at zoom 2 gives
            // 640x480. A zoomFactor of 0 makes the Bitmap constructor throw ArgumentException.
            this.frame = new Bitmap(this.width * zoomFactor, this.height * zoomFactor, PixelFormat.Format32bppPArgb);
        }

        /// <summary>
        /// Render template to internal target bitmap.
        /// </summary>
        /// <param name="frameGraphics">Graphics original from frame</param>
        /// <param name="onOverlay">Draw to the overlay if True, preview window if False.</param>
        public void Render(Graphics frameGraphics, bool onOverlay)
        {
            // set up for rendering
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            // A transparent background is shown as black in the preview. On the overlay it is
            // cleared to transparent, so the result keeps its alpha.
            if (this.Background == Color.Transparent && !onOverlay)
            {
                frameGraphics.Clear(Color.Black);
            }
            else
            {
                frameGraphics.Clear(this.Background);
            }
            if (BackgroundGraphic != null)
            {
                // The graphic is stretched to the unzoomed template size.
                frameGraphics.DrawImage(BackgroundGraphic, 0, 0, this.Width, this.Height);
            }
            // These settings take effect after the background graphic has been drawn, so they
            // apply to the items only.
            frameGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            frameGraphics.SmoothingMode = SmoothingMode.None;

            // draw all items to target graphics
            foreach (TemplateItem item in this.Items)
            {
                item.Draw(frameGraphics, this.dataRouter);
            }
            stopWatch.Stop();


            // This dereferences dataRouter, so DataRouter must be set before this overload is
            // called.
            if (dataRouter.DemoMode)
            {
                Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                frameGraphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                Font preferedFont = new Font("Arial", 20, FontStyle.Bold);
                Font pf = FindFont(frameGraphics, "Demo Mode", rect.Size, preferedFont);
                Brush myBrush = new SolidBrush(Color.FromArgb(127, 255, 255, 255));
                frameGraphics.DrawString("Demo Mode", pf, myBrush, rect, format);
                myBrush.Dispose();
                pf.Dispose();
                preferedFont.Dispose();
                format.Dispose();
            }

            // GetHbitmap returns a new GDI bitmap handle that this method owns, and DeleteObject
            // below frees it. GetHdc locks frameGraphics, and ReleaseHdc must run before that
            // Graphics is drawn with again.
            IntPtr hbmSrc = this.frame.GetHbitmap();
            IntPtr srcDc = frameGraphics.GetHdc();
            BitBlt(hbmSrc, 0, 0, this.width, this.height, srcDc, 0, 0, TernaryRasterOperations.SRCCOPY);
            frameGraphics.ReleaseHdc(srcDc);
            DeleteObject(hbmSrc);
        }
        /// <param name="longString">String to draw.</param>
        /// <param name="room">Rectangle that we are drawing to.</param>
        /// <param name="preferedFont">Font we want to use.</param>
        private static Font FindFont(Graphics g, string longString, Size room, Font preferedFont)
        {
            // The text is scaled by the smaller of the two ratios so it fits both ways. For
            // example, a 200x100 room with text measured at 100x25 gives ratios 4 and 2, so size
            // 20 becomes 40.
            SizeF realSize = g.MeasureString(longString, preferedFont);
            float hRatio = room.Height / realSize.Height;
            float wRatio = room.Width / realSize.Width;

            float ratio = (hRatio < wRatio) ?
            hRatio : wRatio;

            float fontSize = preferedFont.Size * ratio;
            // The returned font is new and owned by the caller. It takes only the family and size
            // of preferedFont.
            return new Font(preferedFont.FontFamily, fontSize);
        }

        /// <summary>
        /// Render template to internal target bitmap.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        public void Render(List<TemplateItem> focusedItems, bool drawBoundingBox, bool drawHatch)
        {
            List<TemplateItem> SelectionFocusedItems = new List<TemplateItem>();
            if (this.DrawSelectionRectangle)
            {
                foreach (var item in this.items)
                {
                    // Selection is in zoomed frame coordinates, so item bounds are scaled to
                    // match. For example, Left 10 at zoom 2 is tested at x 20.
                    Rectangle temp = new Rectangle(item.Left * this.zoomFactor, item.Top * this.zoomFactor, item.Width * this.zoomFactor, item.Height * this.zoomFactor);
                    if (this.selection.IntersectsWith(temp))
                    {
                        SelectionFocusedItems.Add(item);
                    }
                }
            }
            // set up for rendering
            Bitmap workingFrame = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            using (Graphics workingGraphics = Graphics.FromImage(workingFrame))
            {
                // In C#, | binds tighter than &&, so this reads as Transparent && (EditMode |
                // drawHatch). The checkerboard appears only for a transparent background, and only
                // in edit mode or when a hatch is requested.
                if (this.Background == Color.Transparent && this.EditMode | drawHatch)
                {
                    HatchBrush hb = new HatchBrush(HatchStyle.LargeCheckerBoard, Color.White, Color.Gray);
                    workingGraphics.FillRectangle(hb, new RectangleF(0, 0, this.Width, Height));
                    hb.Dispose();
                }

                else
                {
                    workingGraphics.Clear(this.Background);
                }
                workingGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                workingGraphics.SmoothingMode = SmoothingMode.HighQuality;

                if (BackgroundGraphic != null)
                {
                    workingGraphics.DrawImage(BackgroundGraphic, 0, 0, this.Width, this.Height);
                }
                // draw all items to target graphics
                workingGraphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                // Items are drawn with no anti-aliasing and one-bit text, so each pixel is either
                // fully set or left alone.
                workingGraphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                workingGraphics.SmoothingMode = SmoothingMode.None;
                foreach (TemplateItem item in this.Items)
                {
                    item.Draw(workingGraphics, this.dataRouter);
                }
            }

            // draw everything to target graphics for editing
            using (Graphics graphics = Graphics.FromImage(this.frame))
            {

                graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
                graphics.SmoothingMode = SmoothingMode.None;
                // Nearest-neighbour scaling turns each template pixel into a zoomFactor by
                // zoomFactor block. For example, 320x240 at zoom 2 fills a 640x480 frame.
                graphics.DrawImage(workingFrame, 0, 0, this.width * this.zoomFactor, this.height * this.zoomFactor);


                foreach (TemplateItem item in this.Items)
                {
                    if (drawBoundingBox)
                    {
                        // An item is highlighted when it is in focusedItems or touched by the
                        // selection rectangle. Locked items always get a box (red or light
                        // salmon). Plain ShapeTemplateItems get no box unless locked, but
                        // DataShapeTemplateItems do.
                        if ((focusedItems != null && focusedItems.Contains(item)) || (SelectionFocusedItems != null && SelectionFocusedItems.Contains(item)))
                        {
                            if (item.Locked)
                            {
                                item.DrawBoundingBox(graphics, this.zoomFactor, Pens.Red);
                            }
                            else
                            {
                                if (!(item is ShapeTemplateItem) || item is DataShapeTemplateItem)
                                    item.DrawBoundingBox(graphics, this.zoomFactor, Pens.White);
                            }
                        }
                        else
                        {
                            if (item.Locked)
                            {
                                item.DrawBoundingBox(graphics, this.zoomFactor, Pens.LightSalmon);
                            }
                            else
                            {
                                if (!(item is ShapeTemplateItem) || item is DataShapeTemplateItem)
                                    item.DrawBoundingBox(graphics, this.zoomFactor, Pens.Gray);
                            }
                        }
                    }
                }
                if (DrawSelectionRectangle)
                {
                    Pen p = new Pen(Color.DarkBlue);
                    Brush b = new SolidBrush(Color.FromArgb(128, 30, 140, 200));
                    graphics.FillRectangle(b, this.selection);
                    graphics.DrawRectangle(p, this.selection);
                    b.Dispose();
                    p.Dispose();
                }
            }

            workingFrame.Dispose();
        }

        /// <summary>
        /// Returns item under given point, if any.
        /// </summary>
        /// <param name="pt">Point</param>
        /// <returns>Hit template item.</returns>
        public TemplateItem ItemAtPoint(Point pt)
        {
            // Later items paint over earlier ones, so scanning from the end returns the topmost
            // item under the point.
            for (int i = this.items.Count - 1; i >= 0; i--)
            {
                // The hit box is grown around the zoomed item. For example, Left 10, Top 5, Width
                // 20, Height 10 at zoom 2 gives x 17, y 7, width 44 and height 24, against the
                // drawn box at 20, 10, 40, 20.
                Rectangle rc = new Rectangle((this.items[i].Left - 1) * zoomFactor - 1, (this.items[i].Top - 1) * zoomFactor - 1, (this.items[i].Width + 1) * zoomFactor + 2, (this.items[i].Height + 1) * zoomFactor + 2);
                if (rc.Contains(pt))
                {
                    return this.items[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~Template()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose function that can be overwritten in derived classes.
        /// </summary>
        /// <param name="isDisposing">Dispose flag</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // The flag makes repeated Dispose calls no-ops. The finalizer path skips the managed
            // items and frame.
            if (!this.isDisposed)
            {
                if (isDisposing)
                {
                    foreach (TemplateItem item in this.items)
                    {
                        item.Dispose();
                    }

                    this.frame.Dispose();
                }

                this.isDisposed = true;
            }
        }

        //Undo/Redo

        public void Undo()
        {
            if (UndoItemStates.Count > 0)
            {
                // The current list is deep-copied onto the redo stack before being replaced. Items
                // then points to a different list, so references to the old Items list held
                // elsewhere no longer reflect the template.
                RedoItemStates.Push(GenericCopier<List<TemplateItem>>.DeepCopy(items));
                List<TemplateItem> previous = UndoItemStates.Pop();
                this.items = previous;
            }
        }

        public void Redo()
        {
            if (RedoItemStates.Count > 0)
            {
                // This mirrors Undo: the current state is saved to the undo stack before the redo
                // state is restored.
                UndoItemStates.Push(GenericCopier<List<TemplateItem>>.DeepCopy(items));
                List<TemplateItem> next = RedoItemStates.Pop();
                this.items = next;
            }
        }

        public bool CanUndo()
        {
            return UndoItemStates.Count > 0;
        }

        public bool CanRedo()
        {
            return RedoItemStates.Count > 0;
        }

        /// <summary>
        /// Call this before a change. Pushing the pre-change copy makes that change undoable, and
        /// clearing redo drops states that followed an undone change.
        /// </summary>
        public void SaveState()
        {
            RedoItemStates.Clear();
            UndoItemStates.Push(GenericCopier<List<TemplateItem>>.DeepCopy(items));
        }

        public void ResetUndoRedo()
        {
            UndoItemStates = new Stack<List<TemplateItem>>();
            RedoItemStates = new Stack<List<TemplateItem>>();
        }


        //Aligning, and other stuff

        /// <summary>
        /// Aligns selected objects flush left, based on the left-most of them.
        /// </summary>
        /// <param name="items">Items to align.</param>
        /// <returns>Alignment point.</returns>
        public static int AlignObjectsLeft(List<TemplateItem> items)
        {
            // With an empty list, nothing moves and int.MaxValue is returned.
            int x = int.MaxValue;
            foreach (TemplateItem item in items)
            {
                if (item.Left < x)
                {
                    x = item.Left;
                }
            }

            foreach (TemplateItem item in items)
            {
                item.Left = x;
            }

            return x;
        }

        /// <summary>
        /// Aligns selected objects flush right, based on the right-most point of them.
        /// </summary>
        /// <param name="items">Items to align</param>
        /// <returns>Alignment point.</returns>
        public static int AlignObjectsRight(List<TemplateItem> items)
        {
            // With an empty list, nothing moves and int.MinValue is returned.
            int x = int.MinValue;
            foreach (TemplateItem item in items)
            {
                if ((item.Left + item.Width) > x)
                {
                    x = item.Left + item.Width;
                }
            }

            foreach (TemplateItem item in items)
            {
                item.Left = x - item.Width;
            }

            return x;
        }

        /// <summary>
        /// Aligns selected objects centered, based on the widest one of them.
        /// </summary>
        /// <param name="items">Items to align</param>
        public static int AlignObjectsCenter(List<TemplateItem> items)
        {
            // The first of several equally wide items sets the centre. Halves use integer
            // division. For example, the widest item at Left 10, Width 40 gives centre 30, and an
            // item of Width 15 moves to Left 23. An empty list returns 0.
            int w = int.MinValue;
            int x = 0;
            foreach (TemplateItem item in items)
            {
                if (item.Width > w)
                {
                    w = item.Width;
                    x = item.Left + (item.Width / 2);
                }
            }

            foreach (TemplateItem item in items)
            {
                item.Left = x - (item.Width / 2);
            }

            return x;
        }

        /// <summary>
        /// Aligns selected objects flush top, based on the top-most point of them.
        /// </summary>
        /// <param name="items">Items to align.</param>
        public static int AlignObjectsTop(List<TemplateItem> items)
        {
            int x = int.MaxValue;
            foreach (TemplateItem item in items)
            {
                if (item.Top < x)
                {
                    x = item.Top;
                }
            }

            foreach (TemplateItem item in items)
            {
                item.Top = x;
            }

            return x;
        }

        /// <summary>
        /// Aligns selected objects flush bottom, based on the bottom-most point of them.
        /// </summary>
        /// <param name="items">Items to align.</param>
        /// <returns>Alignment point.</returns>
        public static int AlignObjectsBottom(List<TemplateItem> items)
        {
            int x = int.MinValue;
            foreach (TemplateItem item in items)
            {
                if ((item.Top + item.Height) > x)
                {
                    x = item.Top + item.Height;
                }
            }

            foreach (TemplateItem item in items)
            {
                item.Top = x - item.Height;
            }

            return x;
        }

        /// <summary>
        /// Aligns selected objects in the middle, based on the tallest one of them.
        /// </summary>
        /// <param name="items">Items to align.</param>
        /// <returns>Alignment Point</returns>
        public static int AlignObjectsMiddle(List<TemplateItem> items)
        {
            // Same rule as AlignObjectsCenter on the vertical axis. Ties keep the first tallest
            // item, and an empty list returns 0.
            int h = int.MinValue;
            int x = 0;
            foreach (TemplateItem item in items)
            {
                if (item.Height > h)
                {
                    h = item.Height;
                    x = item.Top + (item.Height / 2);
                }
            }

            foreach (TemplateItem item in items)
            {
                item.Top = x - (item.Height / 2);
            }

            return x;
        }

        /// <summary>
        /// Sets the width of all selected objects to the width of the widest one of them.
        /// </summary>
        /// <param name="items">Items to set width of.</param>
        /// <returns>Width that the selected items are set to.</returns>
        public static int MakeItemsSameWidth(List<TemplateItem> items)
        {
            // The stable sort keeps the first of several equally wide items. An empty list returns
            // 0 and changes nothing.
            TemplateItem first = items.OrderByDescending(x => x.Width).FirstOrDefault();
            if (first == null)
                return 0;

            foreach (TemplateItem item in items)
            {
                item.Width = first.Width;
            }

            return first.Width;
        }

        /// <summary>
        /// Sets the height of all selected objects to the height of the tallest one of them.
        /// </summary>
        /// <param name="items">Items to set height of.</param>
        /// <returns>Height that the selected items are set to.</returns>
        public static int MakeItemsSameHeight(List<TemplateItem> items)
        {
            TemplateItem first = items.OrderByDescending(x => x.Height).FirstOrDefault();
            if (first == null)
                return 0;

            foreach (TemplateItem item in items)
            {
                item.Height = first.Height;
            }

            return first.Height;
        }


        /// <summary>
        /// Brings Item to the Front of the Stack, i.e. it will paint over all other objects.
        /// </summary>
        /// <param name="itemsToMove">Items to bring to the front of the Stack.</param>
        /// <param name="items">All items.</param>
        public static void BringItemToFront(List<TemplateItem> itemsToMove, List<TemplateItem> items)
        {
            // All moved items are removed first so none is duplicated, and they are then appended
            // in itemsToMove order. The last one paints on top. Items not already present are
            // appended as well.
            foreach (var item in itemsToMove)
            {
                items.Remove(item);
            }
            foreach (var item in itemsToMove)
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// Sends item to the back of the Stack, i.e. it will paint under all other objects.
        /// </summary>
        /// <param name="itemsToMove">Items to send to the back of the Stack.</param>
        /// <param name="items">All items.</param>
        public static void SendItemToBack(List<TemplateItem> itemsToMove, List<TemplateItem> items)
        {
            foreach (var item in itemsToMove)
            {
                items.Remove(item);
            }
            foreach (var item in itemsToMove)
            {
                // Each item goes to index 0, so the order is reversed. For example, moving [A, B]
                // leaves B at the very back, with A above it.
                items.Insert(0, item);
            }
        }

        /// <summary>
        /// Centers items horizontally. Recommend using AlignObjectsMiddle first.
        /// </summary>
        /// <param name="itemsToMove">Items to Move.</param>
        /// <param name="width">Width of the Template.</param>
        public static void CenterHorizontal(List<TemplateItem> itemsToMove, int width)
        {
            // Integer halving. For example, width 101 gives centre 50, and an item of Width 15
            // gets Left 43.
            int x = width / 2;
            foreach (var item in itemsToMove)
            {
                item.Left = x - item.Width / 2;
            }

        }

        /// <summary>
        /// Centers items vertically. Recommend using AlignObjectsCenter first.
        /// </summary>
        /// <param name="itemsToMove">Items to Move.</param>
        /// <param name="height">Height of the Template.</param>
        public static void CenterVertical(List<TemplateItem> itemsToMove, int height)
        {
            int y = height / 2;
            foreach (var item in itemsToMove)
            {
                item.Top = y - item.Height / 2;
            }

        }


        /// <summary>
        /// Adjusts items evenly along their horizontal axis.
        /// </summary>
        public static void HorizontalSpacingEqual(List<TemplateItem> itemsToMove)
        {
            // Decimal keeps half-pixel centres exact until the final truncating cast. For example,
            // centres 10, 30 and 70 give spacing 30, so the middle centre moves to 40. At least
            // two items are needed: one divides decimal by zero and throws, and none makes Min
            // throw.
            decimal FindCenter(TemplateItem item) => item.Left + HalfWidth(item);
            decimal HalfWidth(TemplateItem item) => item.Width / 2m;
            decimal min = itemsToMove.Min(FindCenter);
            decimal distance = (itemsToMove.Max(FindCenter) - min) / (itemsToMove.Count - 1);
            var order = itemsToMove?.OrderBy(FindCenter).ToList();
            for (int i = 0; i < order?.Count; i++)
            {
                var item = order[i];
                item.Left = i == order.Count ? item.Left : (int)(min + (distance * i) - HalfWidth(item));
            }
        }
        /// <summary>
        /// Adjusts items evenly along their vertical axis.
        /// </summary>
        public static void VerticalSpacingEqual(List<TemplateItem> itemsToMove)
        {
            // Same spacing as the horizontal version, in double, on Top and Height. At least two
            // items are needed.
            double FindCenter(TemplateItem item) => item.Top + HalfHeight(item);
            double HalfHeight(TemplateItem item) => item.Height / 2.0;
            double min = itemsToMove.Min(FindCenter);
            double distance = (itemsToMove.Max(FindCenter) - min) / (itemsToMove.Count - 1);
            var order = itemsToMove?.OrderBy(FindCenter).ToList();
            for (int i = 0; i < order?.Count; i++)
            {
                var item = order[i];
                item.Top = i == order.Count ? item.Top : (int)(min + (distance * i) - HalfHeight(item));
            }
        }

        /// <summary>
        /// Increases spacing between items along their horizontal axis.
        /// </summary>
        public static void HorizontalSpacingIncrease(List<TemplateItem> itemsToMove)
        {
            var order = itemsToMove?.OrderBy(item => item.Left).ToList();
            for (int i = 1; i < order?.Count; i++)
            {
                // The i-th item from the left moves by i, so each gap grows by 1. For example,
                // Lefts 0, 10 and 20 become 0, 11 and 22.
                order[i].Left += i;
            }
        }
        /// <summary>
        /// Increases spacing between items along their vertical axis.
        /// </summary>
        public static void VerticalSpacingIncrease(List<TemplateItem> itemsToMove)
        {
            var order = itemsToMove?.OrderBy(item => item.Top).ToList();
            for (int i = 1; i < order?.Count; i++)
            {
                order[i].Top += i;
            }
        }

        /// <summary>
        /// Decreases spacing between items along their horizontal axis.
        /// </summary>
        public static void HorizontalSpacingDecrease(List<TemplateItem> itemsToMove)
        {
            var order = itemsToMove?.OrderBy(item => item.Left).ToList();
            for (int i = 1; i < order?.Count; i++)
            {
                var item = order[i];
                // Items sharing the leftmost Left stay put. The others move left by their rank, so
                // each gap shrinks by 1.
                if (item.Left != order[0].Left)
                {
                    item.Left -= i;
                }
            }
        }
        /// <summary>
        /// Decreases spacing between items along their vertical axis.
        /// </summary>
        public static void VerticalSpacingDecrease(List<TemplateItem> itemsToMove)
        {
            var order = itemsToMove?.OrderBy(item => item.Top).ToList();
            for (int i = 1; i < order?.Count; i++)
            {
                var item = order[i];
                if (item.Top != order[0].Top)
                {
                    item.Top -= i;
                }
            }
        }

        /// <summary>
        /// Removes spacing between items along their horizontal axis.
        /// </summary>
        public static void HorizontalSpacingRemove(List<TemplateItem> itemsToMove)
        {
            var order = itemsToMove?.OrderBy(item => item.Left).ToList();
            for (int i = 1; i < order?.Count; i++)
            {
                // This uses the previous item's already updated position, so items are chained
                // edge to edge. For example, Lefts 0, 30 and 80 with Width 20 become 0, 20 and 40.
                order[i].Left = order[i - 1].Left + order[i - 1].Width;
            }
        }
        /// <summary>
        /// Removes spacing between items along their vertical axis.
        /// </summary>
        public static void VerticalSpacingRemove(List<TemplateItem> itemsToMove)
        {
            var order = itemsToMove?.OrderBy(item => item.Top).ToList();
            for (int i = 1; i < order?.Count; i++)
            {
                order[i].Top = order[i - 1].Top + order[i - 1].Height;
            }
        }

        #region Load and Save Methods

        /// <summary>
        /// Save template to a file
        /// </summary>
        public void SaveToFile(string fileName)
        {
            BinaryFormatter bf = new BinaryFormatter();
            var surrogateSelector = new SurrogateSelector();
            var brushSerializer = new BrushSerializer();
            // SolidBrush cannot be serialized by BinaryFormatter, so this surrogate writes it as
            // four colour channels. The load methods register the same surrogate; without it,
            // brushes written here could not be read back.
            surrogateSelector.AddSurrogate(typeof(SolidBrush), new StreamingContext(StreamingContextStates.All), brushSerializer);
            bf.SurrogateSelector = surrogateSelector;

            using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                bf.Serialize(stream, this);
            }
            // History is discarded only after the file has been written. If Serialize throws, the
            // history is kept.
            this.ResetUndoRedo();

        }

        /// <summary>
        /// Load a template from a file
        /// </summary>
        public static Template LoadFromFile(string fileName, int width, int height)
        {
            BinaryFormatter bf = new BinaryFormatter();
            var surrogateSelector = new SurrogateSelector();
            var brushSerializer = new BrushSerializer();
            surrogateSelector.AddSurrogate(typeof(SolidBrush), new StreamingContext(StreamingContextStates.All), brushSerializer);
            bf.SurrogateSelector = surrogateSelector;
            bf.Binder = new TemplateSerializationBinder();

            Template loaded = new Template(width, height);

            // SerializationException and FileLoadException reach the caller. Any other failure
            // returns null instead. For example, a missing file raises FileNotFoundException,
            // which is an IOException and not a FileLoadException.
            try
            {
                using (Stream stream = File.OpenRead(fileName))
                {
                    loaded = (Template)bf.Deserialize(stream);
                }
                // force zoomed 100% because this class is used by classes that don't know about zoom factors
                loaded.ResizeTargetBitmap(width, height, 1);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (FileLoadException)
            {
                throw;
            }
            catch (Exception)
            {
                // just discard and return null
                loaded = null;
            }
            if (loaded != null)
            {
                // The undo and redo stacks are null after deserialization, so they must be
                // recreated before Undo, Redo or SaveState runs.
                loaded.ResetUndoRedo();
            }

            //Legacy file issue.  Add RepeatOffset to items that are missing it
            foreach (var item in loaded?.Items ?? Enumerable.Empty<TemplateItem>())
            {
                // Only items of this source class are patched. A null RepeatOffset in such an item
                // becomes 0. When loaded is null, the loop runs over an empty sequence.
                if (item is DataTextTemplateItem && (item as DataTextTemplateItem).SourceClass == "WELVANIX Aquatic Sports")
                {
                    if ((item as DataTextTemplateItem).RepeatOffset == null)
                        (item as DataTextTemplateItem).RepeatOffset = 0;
                }
                else if (item is DataGraphicTemplateItem && (item as DataGraphicTemplateItem).SourceClass == "WELVANIX Aquatic Sports")
                {
                    if ((item as DataGraphicTemplateItem).RepeatOffset == null)
                        (item as DataGraphicTemplateItem).RepeatOffset = 0;
                }
            }

            return loaded;
        }
        /// <summary>
        /// Used only to determine if a bitmap is getting set to Null in OnDeserializing.
        /// </summary>
        public static Template LoadFromFile(string fileName)
        {
            BinaryFormatter bf = new BinaryFormatter();
            var surrogateSelector = new SurrogateSelector();
            var brushSerializer = new BrushSerializer();
            surrogateSelector.AddSurrogate(typeof(SolidBrush), new StreamingContext(StreamingContextStates.All), brushSerializer);
            bf.SurrogateSelector = surrogateSelector;
            bf.Binder = new TemplateSerializationBinder();

            // The private ctor creates no frame. The deserialized instance gets its frame from its
            // own stored width and height at zoom 1.
            Template loaded = new Template();

            try
            {
                using (Stream stream = File.OpenRead(fileName))
                {
                    loaded = (Template)bf.Deserialize(stream);
                }
                // force zoomed 100% because this class is used by classes that don't know about zoom factors
                loaded.ResizeTargetBitmap(loaded.width, loaded.height, 1);
            }
            catch (SerializationException)
            {
                throw;
            }
            catch (FileLoadException)
            {
                throw;
            }
            catch (Exception)
            {
                // just discard and return null
                loaded = null;
            }

            return loaded;
        }


        private static class GenericCopier<T>
        {
            /// <summary>
            /// This deep-copies by a serialize and deserialize round trip. Everything reachable
            /// must be serializable, and [NonSerialized] fields of the copies come back at their
            /// default values.
            /// </summary>
            public static T DeepCopy(object objectToCopy)
            {
                using (var ms = new MemoryStream())
                {
                    var bf = new BinaryFormatter();
                    bf.Serialize(ms, objectToCopy);
                    // The stream must be rewound to the start, or Deserialize would begin reading
                    // at the end of the data just written.
                    ms.Seek(0, 0);
                    return (T)(bf.Deserialize(ms));
                }
            }
        }

        private class BrushSerializer : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                // This is an exact type match, so subclasses of SolidBrush write no entries.
                if(obj.GetType() == typeof(SolidBrush))
                {
                    SolidBrush brush = obj as SolidBrush;

                    info.AddValue("BrushType", "SolidBrush");
                    // The channels are written as invariant-culture strings. GetByte on load
                    // converts them back through the formatter's converter.
                    info.AddValue("Color_R", brush.Color.R.ToString(CultureInfo.InvariantCulture));
                    info.AddValue("Color_G", brush.Color.G.ToString(CultureInfo.InvariantCulture));
                    info.AddValue("Color_B", brush.Color.B.ToString(CultureInfo.InvariantCulture));
                    info.AddValue("Color_A", brush.Color.A.ToString(CultureInfo.InvariantCulture));
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                // Brush types other than SolidBrush are returned unchanged.
                if(info.GetString("BrushType") == "SolidBrush")
                {
                    byte alpha = info.GetByte("Color_A");
                    byte blue = info.GetByte("Color_B");
                    byte green = info.GetByte("Color_G");
                    byte red = info.GetByte("Color_R");

                    obj = new SolidBrush(Color.FromArgb(alpha, red, green, blue));
                }

                return obj;
            }
        }
        #endregion
        /// <summary>
        /// Sequential layout keeps the four bytes in the order the native BLENDFUNCTION expects, so
        /// the fields must not be reordered.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BLENDFUNCTION
        {
            private byte BlendOp;
            private byte BlendFlags;
            private byte SourceConstantAlpha;
            private byte AlphaFormat;

            public BLENDFUNCTION(byte op, byte flags, byte alpha, byte format)
            {
                this.BlendOp = op;
                this.BlendFlags = flags;
                this.SourceConstantAlpha = alpha;
                this.AlphaFormat = format;
            }
        }
    }
}
