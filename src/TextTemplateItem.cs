/*
 * Draws a block of text onto a System.Drawing Graphics using one of three routes: GDI+ DrawString,
 * raw GDI DrawText rendered into a premultiplied 32-bit DIB and alpha-blended, or RTF markup built
 * from the text. Font and colour setters discard the cached GDI+ Font, GDI font handle and
 * brushes, and each draw method rebuilds whatever is missing when it next runs. In edit mode some
 * setters set Width or Height to -1, and the next non-RTF Draw then measures the text and resizes
 * the item to fit. Draw picks the route from DataFormat, from whether OutlineColor is transparent
 * or unset, and from whether FontName contains "DisplayLink". Each route fills the background and
 * can outline the text by drawing it repeatedly at a 3x3 block of offsets. In scroll mode each
 * route moves scrollOffset two pixels left per call and wraps it to the right edge; strikeout is
 * drawn last, over the rectangle the chosen route reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

using Welvanix.DisplayLink.Interfaces.DataInput;
using Welvanix.DisplayLink.Interfaces.DataRouter;

using RTF;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// Brushes, the GDI+ Font, the GDI font handle and the strikeout flag are NonSerialized, so
    /// after deserialization they are null, zero or false; the draw methods recreate the brushes
    /// and fonts lazily, while strikeout is simply lost.
    /// </summary>
    [Serializable()]
    public class TextTemplateItem : TemplateItem
    {
        #region Constructor

        /// <summary>
        /// Only Alignment is set here; font, colour and brush fields stay at their defaults, and
        /// the draw methods create any missing brush or font the first time they run.
        /// </summary>
        public TextTemplateItem()
        {
            Alignment = ContentAlignment.MiddleLeft;
        }

        #endregion Constructor
        
        #region Properties

        public override int Left
        {
            get { return base.Left; }

            set
            {
                base.Left = value;
                // Moving the item restarts a scrolling text at the new left edge instead of
                // keeping an offset that belonged to the old position.
                scrollOffset = Left;
            }
        }

        [DisplayName("Font Name")]
        [Category("Font")]
        public string FontName
        {
            get { return fontName; }

            set
            {
                if (fontName != value)
                {
                    fontName = value;
                    // Both the GDI font handle and the GDI+ Font depend on the name, so both are
                    // released and reset to IntPtr.Zero or null; the next Draw sees the empty
                    // value and rebuilds them with the new name.
                    GDINativeMethods.DeleteObject(gdiFont);
                    fontToUse?.Dispose();
                    fontToUse = null;
                    gdiFont = IntPtr.Zero;

                    if (EditMode)
                    {
                        // Width or Height of -1 is the marker the non-RTF draw paths check to
                        // measure the text and resize the item; the rich-text path never measures,
                        // so an RTF item keeps the box it was given.
                        if (DataFormat == null || DataFormat != TemplateDataFormat.Rtf)
                        {
                            Width = -1;
                            Height = -1;
                        }
                    }
                }
            }
        }

        [DisplayName("Size")]
        [Category("Font")]
        public int FontSize
        {
            get { return fontSize; }

            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    // Same invalidation as FontName: the cached fonts are dropped so the new size
                    // applies on the next Draw, and a non-RTF item in edit mode is re-measured.
                    GDINativeMethods.DeleteObject(gdiFont);
                    fontToUse?.Dispose();
                    fontToUse = null;
                    gdiFont = IntPtr.Zero;

                    if (EditMode)
                    {
                        if (DataFormat == null || DataFormat != TemplateDataFormat.Rtf)
                        {
                            Width = -1;
                            Height = -1;
                        }
                    }
                }
            }
        }

        [DisplayName("Bold")]
        [DefaultValue(false)]
        [Category("Font")]
        public bool FontBold
        {
            get { return fontBold; }

            set
            {
                if (fontBold != value)
                {
                    // Only Width is reset in edit mode, but that is enough: the draw paths
                    // re-measure when either Width or Height is -1, and then recompute both.
                    GDINativeMethods.DeleteObject(gdiFont);
                    fontToUse?.Dispose();
                    fontToUse = null;
                    gdiFont = IntPtr.Zero;
                    fontBold = value;

                    if (EditMode)
                        Width = -1;
                }
            }
        }

        [DisplayName("Italic")]
        [DefaultValue(false)]
        [Category("Font")]
        public bool FontItalic
        {
            get { return fontItalic; }

            set
            {
                if (fontItalic != value)
                {
                    // Italic only invalidates the cached fonts; it does not request re-measuring,
                    // so the item keeps its current size.
                    GDINativeMethods.DeleteObject(gdiFont);
                    fontToUse?.Dispose();
                    fontToUse = null;
                    gdiFont = IntPtr.Zero;
                    fontItalic = value;
                }
            }
        }

        [DisplayName("Underline")]
        [DefaultValue(false)]
        [Category("Font")]
        public bool FontUnderline
        {
            get { return fontUnderline; }

            set
            {
                if (fontUnderline != value)
                {
                    // Like italic, underline invalidates the fonts without resizing. On the raster
                    // path the underline is drawn as a separate GDI+ line, because the GDI font is
                    // created without an underline.
                    GDINativeMethods.DeleteObject(gdiFont);
                    fontToUse?.Dispose();
                    fontToUse = null;
                    gdiFont = IntPtr.Zero;
                    fontUnderline = value;
                }
            }
        }

        public bool FontStrikeout
        {
            get { return fontStrikeout; }

            set
            {
                if (fontStrikeout != value)
                {
                    // Strikeout is not part of either font: the GDI+ style omits it and CreateFont
                    // gets 0 for it. Draw paints it as a line afterwards, so rebuilding the fonts
                    // here recreates them unchanged.
                    GDINativeMethods.DeleteObject(gdiFont);
                    fontToUse?.Dispose();
                    fontToUse = null;
                    gdiFont = IntPtr.Zero;
                    fontStrikeout = value;
                }
            }
        }

        [DisplayName("Text Color")]
        [Category("Color")]
        public Color FontColor
        {
            get { return fontColor; }

            set
            {
                if (fontColor != value)
                {
                    fontColor = value;
                    // Integer math gives roughly three quarters of each channel: 255 becomes 255/4
                    // = 63, then 63*3 = 189; 10 becomes 2, then 6. The three-argument FromArgb
                    // makes the dim colour fully opaque.
                    dimFontColor = Color.FromArgb((fontColor.R / 4) * 3, (fontColor.G / 4) * 3, (fontColor.B / 4) * 3);

                    // Brushes are replaced here so the next draw uses the new colour; the old ones
                    // are disposed first to free their GDI+ objects.
                    if (fontBrush != null)
                        fontBrush.Dispose();

                    fontBrush = new SolidBrush(fontColor);

                    if (dimFontBrush != null)
                        dimFontBrush.Dispose();

                    dimFontBrush = new SolidBrush(dimFontColor);
                }
            }
        }

        [DisplayName("Background Color")]
        [Category("Color")]
        public Color BackgroundColor
        {
            get { return backgroundColor; }

            set
            {
                // There is no equality check, so every assignment replaces the brush, even when
                // the colour is the same.
                backgroundColor = value;

                if (backgroundBrush != null)
                    backgroundBrush.Dispose();

                backgroundBrush = new SolidBrush(backgroundColor);
            }
        }

        [DisplayName("Outline Color")]
        [Category("Color")]
        public Color OutlineColor
        {
            get { return outlineColor; }

            set
            {
                // Switching between transparent and visible moves Draw to a path with different
                // padding. GDI+ pads by 4 with an outline and by 1 without; raster pads by 2 with
                // an outline and by 0 without. That switch therefore forces a re-measure in edit
                // mode, while changing from one visible colour to another keeps the size.
                if (EditMode)
                    if ((outlineColor == Color.Transparent && value != Color.Transparent) || (outlineColor != Color.Transparent && value == Color.Transparent))
                        Width = -1;

                outlineColor = value;

                if (outlineBrush != null)
                    outlineBrush.Dispose();

                outlineBrush = new SolidBrush(outlineColor);
            }
        }
        
        /// <summary>
        /// The GDI+ paths map the nine ContentAlignment values onto StringFormat alignments. The
        /// raster paths map them onto DT_ flags and also place the text rectangle themselves.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleLeft)]
        public ContentAlignment Alignment
        { get; set; }

        [DisplayName("Text")]
        [MergableProperty(false)]
        public virtual string TextToDraw
        {
            get { return _textToDraw; }

            set
            {
                // Changing the text in edit mode resets only Width, which is still enough to make
                // a non-RTF path re-measure both dimensions on the next Draw.
                if (value != _textToDraw)
                {
                    _textToDraw = value;

                    if (EditMode)
                    {
                        if (DataFormat == null || DataFormat != TemplateDataFormat.Rtf)
                            Width = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Only Rtf selects the rich-text branch in Draw; null and every other value use the plain
        /// text paths.
        /// </summary>
        public TemplateDataFormat? DataFormat
        { get; set; }

        [Browsable(false)]
        public bool Updated
        { get; set; }

        /// <summary>
        /// When set, most paths paint the text face with dimFontColor or dimFontBrush. The raster
        /// scrolling path is the exception and always uses FontColor.
        /// </summary>
        [Browsable(false)]
        public bool FontDim
        {
            get { return fontDim; }

            set { fontDim = value; }
        }

#endregion Properties

        #region Methods
        
        public override void Draw(System.Drawing.Graphics g, IDataRouter dataRouter)
        {
            // A null text returns before anything is drawn, so even the background fill is
            // skipped.
            if (TextToDraw == null)
                return;

            // This is the starting rectangle the raster paths pass to DrawText with DT_CALCRECT,
            // which overwrites it with the measured extent. The GDI+ paths replace it with the
            // item bounds through their out parameter.
            var rect = new RECT(0, 0, 1000, 1000);

            if (DataFormat == TemplateDataFormat.Rtf)
            {
                // The outline counts as absent both when it is Transparent and when it is
                // default(Color). These two compare unequal, and a colour that was never assigned
                // stays at default.
                if (OutlineColor == System.Drawing.Color.Transparent || OutlineColor == default(Color))
                {
                    // For rich text, only fonts whose name lacks "DisplayLink" are drawn.
                    if (!FontName.Contains("DisplayLink"))
                        DrawRichTextGdiPlusNoOutline(g, dataRouter, out rect);
                }
                else
                {
                    if (!FontName.Contains("DisplayLink"))
                    { }
                }
            }
            else
            {
                if (OutlineColor == System.Drawing.Color.Transparent || OutlineColor == default(Color))
                {
                    // Names containing "DisplayLink" go to the GDI route, which creates its font
                    // by face name with CreateFont; all other names go to GDI+ Font and
                    // DrawString. FontName must be non-null here because Contains is called on it.
                    if (FontName.Contains("DisplayLink"))
                        DrawTextRasterNoOutline(g, dataRouter, ref rect);
                    else
                        DrawTextGdiPlusNoOutline(g, dataRouter, out rect);
                }
                else
                {
                    if (FontName.Contains("DisplayLink"))
                        DrawTextRasterOutline(g, dataRouter, ref rect);
                    else
                        DrawTextGdiPlusOutline(g, dataRouter, ref rect);
                }
            }

            // Strikeout uses whatever rect the chosen path reported: the full item bounds for the
            // GDI+ and rich-text paths, and the aligned text rectangle for the raster paths.
            if (FontStrikeout)
            {
                Pen fontPen = FontDim ? new Pen(dimFontColor, 3) : new Pen(FontColor, 3);
                // Worked example: with rect top 0 and bottom 32, the 3-pixel line runs from y = 32
                // - 32/4 = 24 at the left edge to y = 0 + 5*(32/16) = 10 at the right edge. Both
                // divisions are integer divisions.
                g.DrawLine(fontPen, rect.left, rect.bottom - rect.height / 4, rect.right, rect.top + 5 * (rect.height / 16));
                fontPen.Dispose();
            }
        }

        private void DrawTextGdiPlusOutline(System.Drawing.Graphics g, IDataRouter dataRouter, ref RECT rect)
        {
            // The GDI+ font is built once and reused until a font setter disposes it; strikeout is
            // left out of the style because Draw paints it separately.
            if (fontToUse == null)
            {
                var style = FontStyle.Regular;

                if (FontBold)
                    style |= FontStyle.Bold;

                if (FontUnderline)
                    style |= FontStyle.Underline;

                if (FontItalic)
                    style |= FontStyle.Italic;

                fontToUse = new Font(FontName, FontSize, style);
            }

            // Brushes are not serialized and may not exist yet, so each missing brush is recreated
            // from the stored colour before drawing.
            if (fontBrush == null)
                fontBrush = new SolidBrush(FontColor);

            if (dimFontBrush == null)
                dimFontBrush = new SolidBrush(dimFontColor);

            if (backgroundBrush == null)
                backgroundBrush = new SolidBrush(BackgroundColor);

            if (outlineBrush == null)
                outlineBrush = new SolidBrush(OutlineColor);

            // GenericTypographic is copied as the base, and then LineLimit, NoClip and NoWrap are
            // cleared so that only the flags added below apply.
            var format = new StringFormat(System.Drawing.StringFormat.GenericTypographic)
            {
                Trimming = System.Drawing.StringTrimming.None
            };

            // clear all flags
            format.FormatFlags &= ~StringFormatFlags.LineLimit;
            format.FormatFlags &= ~StringFormatFlags.NoClip;
            format.FormatFlags &= ~StringFormatFlags.NoWrap;

            // the format for LMT format needs to be different to get word wrapping to kick in.
            if (this is DataTextTemplateItem)
            {
                if (DataFormat != TemplateDataFormat.Rtf)
                    format.FormatFlags |= StringFormatFlags.NoWrap;
            }

            // The row of the ContentAlignment sets LineAlignment (top, middle, bottom become Near,
            // Center, Far), and the column sets Alignment (left, centre, right become Near,
            // Center, Far).
            switch (Alignment)
            {
                case ContentAlignment.TopLeft:
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Near; break;

                case ContentAlignment.TopCenter:
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Near; break;

                case ContentAlignment.TopRight:
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Near; break;

                case ContentAlignment.MiddleLeft:
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center; break;

                case ContentAlignment.MiddleCenter:
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center; break;

                case ContentAlignment.MiddleRight:
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Center; break;

                case ContentAlignment.BottomLeft:
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Far; break;

                case ContentAlignment.BottomCenter:
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Far; break;

                case ContentAlignment.BottomRight:
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Far; break;
            }

            // needed to determine editing size
            var textExtent = g.MeasureString(TextToDraw, fontToUse, new PointF(Left, Top), format);

            // Width or Height of -1 means "size to content". The measured extent is padded by 4
            // for the outline before truncation, so 57.6 x 20.3 becomes 61 x 24, and the scroll
            // position restarts at Left.
            if (Height == -1 || Width == -1)
            {
                if (Width != (int)(textExtent.Width + 4))
                    Width = (int)(textExtent.Width + 4);

                if (Height != (int)(textExtent.Height + 4))
                    Height = (int)(textExtent.Height + 4);

                scrollOffset = Left;
            }

            // actualWidth keeps the unpadded text width for the scroll wrap-around test. It is
            // refreshed on every call, so a text change affects scrolling at once.
            actualWidth = (int)textExtent.Width;

            // The GDI+ paths report the whole item rectangle to Draw, which places the strikeout
            // across it.
            rect = new RECT(Left, Top, Left + Width, Top + Height);
            var outerRectangle = new RectangleF(Left, Top, Width, Height);
            // Clipping to the item keeps the outline offsets and scrolled text inside it;
            // ResetClip at the end removes the clip again.
            g.SetClip(outerRectangle);

            // draw a clear rectangle over the region we want to display text in
            g.FillRectangle(backgroundBrush, outerRectangle);

            // In scroll mode the layout rectangle starts at scrollOffset and its width grows by
            // Left - scrollOffset, so its right edge always stays at Left + Width. NoWrap keeps
            // the text on one line, and NoClip lets it extend past the layout rectangle while the
            // item clip still bounds it.
            if (Scroll)
            {
                // scroll text can only support left to right

                // turn off word wrapping
                format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;

                // create a rectangle that can scroll the text out of
                var textRectangle = new RectangleF(scrollOffset, outerRectangle.Top, outerRectangle.Width + (Left - scrollOffset), outerRectangle.Height);

                // draw a box of 'black' around the text

                // set anti-aliasing on for larger fonts
                if (FontSize > AntiAliasThreshold)
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                else
                    g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

                // The outline is the text drawn nine times in outlineBrush at offsets (0..2,
                // 0..2). The real text goes at (1,1), the centre of that block, so the outline
                // extends one pixel beyond the glyphs on every side.
                for (int x = 0; x < 3; x++)
                {
                    for (int y = 0; y < 3; y++)
                    {
                        g.DrawString(TextToDraw, fontToUse, outlineBrush, textRectangle.OffsetNew(x, y), format);
                    }
                }

                // set anti-aliasing on for larger fonts
                if (FontSize > AntiAliasThreshold)
                    g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                else
                    g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

                // draw the 'white' text 1,1 from 'black'
                g.DrawString(TextToDraw, fontToUse, fontBrush, textRectangle.OffsetNew(1, 1), format);

                // adjust scroll offset
                scrollOffset -= 2;

                // Worked example: Left 10, Width 100, actualWidth 50. Each call subtracts 2; the
                // test first holds when scrollOffset + 50 < 10, which is at -42, and the text then
                // restarts at 110, just past the right edge.
                if (scrollOffset + actualWidth < Left)
                    scrollOffset = Left + Width; // reset scroll as it's left the displayable area
            }
            else // no scrolling
            {
                // Dim text uses the same nine-offset outline but paints the face with
                // dimFontBrush.
                if (FontDim)
                {
                    // set anti-aliasing on for larger fonts
                    if (FontSize > AntiAliasThreshold)
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    else
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                    for (int x = 0; x < 3; x++)
                    {
                        for (int y = 0; y < 3; y++)
                        {
                            g.DrawString(TextToDraw, fontToUse, outlineBrush, outerRectangle.OffsetNew(x, y), format);
                        }
                    }

                    // set anti-aliasing on for larger fonts
                    if (FontSize > AntiAliasThreshold)
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    else
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                    g.DrawString(TextToDraw, fontToUse, dimFontBrush, outerRectangle.OffsetNew(1, 1), format);
                }
                else
                {
                    // TextContrast is set only in this non-dim branch and remains on g afterwards,
                    // so later drawing on the same Graphics inherits it.
                    g.TextContrast = 12;

                    // set anti-aliasing on for larger fonts
                    if (FontSize > AntiAliasThreshold)
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    else
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                    for (int x = 0; x < 3; x++)
                    {
                        for (int y = 0; y < 3; y++)
                        {
                            g.DrawString(TextToDraw, fontToUse, outlineBrush, outerRectangle.OffsetNew(x, y), format);
                        }
                    }

                    // set anti-aliasing on for larger fonts
                    if (FontSize > AntiAliasThreshold)
                        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    else
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixel;

                    g.DrawString(TextToDraw, fontToUse, fontBrush, outerRectangle.OffsetNew(1, 1), format);
                }
            }

            // ResetClip clears all clipping on g, not just the rectangle set above. The
            // StringFormat is disposed because a new one is created on every call.
            g.ResetClip();
            format.Dispose();
        }

        private void DrawTextRasterOutline(System.Drawing.Graphics g, IDataRouter dataRouter, ref RECT rect)
        {
            // CreateFont receives 700 or 0 for bold, 1 or 0 for italic, and FontName as the face;
            // the size arguments are all 0. Underline is drawn later as a GDI+ line, and Draw adds
            // strikeout.
            var gdiWeight = FontBold == true ? 700 : 0;
            var gdiItalic = FontItalic == true ? 1U : 0U;

            uint format = GDINativeMethods.DT_NOPREFIX;

            // The handle stays cached in gdiFont until a font setter or Dispose deletes it and
            // sets it back to IntPtr.Zero.
            if (gdiFont == IntPtr.Zero)
            {
                gdiFont = GDINativeMethods.CreateFont(0, 0, 0, 0, gdiWeight, gdiItalic,
                                            0, 0, 0, 0, 0, FontQuality.PROOF_QUALITY, 0, FontName);
            }

            if (backgroundBrush == null)
                backgroundBrush = new SolidBrush(BackgroundColor);

            // The background is filled through GDI+ before GetHdc, because g cannot be used for
            // GDI+ drawing while its HDC is held.
            try
            {
                // draw a clear rectangle over the region we want to display text in
                g.FillRectangle(backgroundBrush, new RectangleF(Left, Top, Width, Height));
            }
            catch (OverflowException E)
            {
                // An overflow caused by extreme geometry is rethrown with Left, Top, Width, Height
                // and FontName in the message, and the original exception is kept as the inner
                // exception.
                throw new Exception(string.Format("{0}, {1}, {2}, {3}, {4}", Left, Top, Width, Height, FontName), E);
            }

            // These flags align lines relative to each other inside the text block that DrawText
            // lays out; the rectangle switch further down positions the block itself within the
            // item.
            switch (Alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    format |= GDINativeMethods.DT_CENTER;
                    break;

                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    format |= GDINativeMethods.DT_RIGHT;
                    break;

                default:
                    format |= GDINativeMethods.DT_LEFT;
                    break;
            }

            var gDC = g.GetHdc();
            try
            {
                // TextRenderer calls DrawText() which is DT_TOP/DT_LEFT aligned only
                // We use the raw DrawText() function so we can specify more flags as
                // we need DT_CALCRECT which returns the pixel area used by the text.
                GDINativeMethods.SetGraphicsMode(gDC, GraphicsMode.GM_ADVANCED);

                if (GDINativeMethods.GetMapMode(gDC) != 1)
                    GDINativeMethods.SetMapMode(gDC, 1);

                // The cached font must be selected before measuring, because DT_CALCRECT measures
                // with whatever font is selected into the DC.
                GDINativeMethods.SelectObject(gDC, gdiFont);

                // DrawText returns the text height. It is kept as textHeight for vertical placement.
                int textHeight = GDINativeMethods.DrawText(gDC, TextToDraw, -1, ref rect, format | GDINativeMethods.DT_CALCRECT);

                // When auto-sizing, the raster outline path pads by 2, so a measured extent of 60
                // x 16 becomes an item of 62 x 18.
                if (Height == -1 || Width == -1)
                {
                    // we need to adjust by one due the dimensions usually being proportionally one pixel smaller than when drawn
                    if (Width != (rect.right - rect.left) + 2)
                        Width = (rect.right - rect.left) + 2;

                    if (Height != (rect.bottom - rect.top) + 2)
                        Height = (rect.bottom - rect.top) + 2;

                    scrollOffset = Left;
                }

                // actualWidth is the unpadded measured width, used only by the scroll wrap-around
                // test.
                actualWidth = rect.right - rect.left;

                // Worked example for MiddleCenter: Left 10, Top 20, Width 100, Height 40, measured
                // width 60 and textHeight 16 give left 10 + 50 - 30 = 30, top 20 + 20 - 8 = 32,
                // right 90 and bottom 44. Bottom rows use Top + Height - textHeight, and right
                // columns use Left + Width - width.
                switch (Alignment)
                {
                    case ContentAlignment.BottomCenter:
                        // Turns the measured rect into the on-screen rect. The vertical position
                        // uses textHeight; the horizontal position uses the measured width.
                        // DrawAlphaRasterText only uses left and top, so the right and bottom
                        // values here matter only to the underline.
                        rect = new RECT(Left + (Width / 2) - (rect.width / 2), Top + Height - textHeight, Left + (Width / 2) - (rect.width / 2) + rect.width, Top + Height);
                        break;

                    case ContentAlignment.BottomLeft:
                        rect = new RECT(Left, Top + Height - textHeight, Left + Width, Top + Height);
                        break;

                    case ContentAlignment.BottomRight:
                        rect = new RECT(Left + Width - rect.width, Top + Height - textHeight, Left + Width, Top + Height);
                        break;

                    case ContentAlignment.MiddleCenter:
                        rect = new RECT(Left + (Width / 2) - (rect.width / 2), Top + (Height / 2) - (textHeight / 2), Left + (Width / 2) - (rect.width / 2) + rect.width, Top + (Height / 2) + (textHeight / 2));
                        break;

                    case ContentAlignment.MiddleLeft:
                        rect = new RECT(Left, Top + (Height / 2) - (textHeight / 2), Left + Width, Top + (Height / 2) + (textHeight / 2));
                        break;

                    case ContentAlignment.MiddleRight:
                        rect = new RECT(Left + Width - rect.width, Top + (Height / 2) - (textHeight / 2), Left + Width, Top + (Height / 2) + (textHeight / 2));
                        break;

                    case ContentAlignment.TopLeft:
                        rect = new RECT(Left, Top, Left + Width, Top + Height);
                        break;

                    case ContentAlignment.TopCenter:
                        rect = new RECT(Left + (Width / 2) - (rect.width / 2), Top, Left + (Width / 2) - (rect.width / 2) + rect.width, Top + Height);
                        break;

                    case ContentAlignment.TopRight:
                        rect = new RECT(Left + Width - rect.width, Top, Left + Width, Top + Height);
                        break;

                    default:
                        rect = new RECT(Left, Top, Left + Width, Top + Height);
                        break;
                }

                // Only the left edge is replaced. That is all DrawAlphaRasterText reads for
                // horizontal placement, while the underline below still ends at rect.right.
                if (Scroll)
                {
                    // text can only scroll from right to left at this point
                    rect.left = scrollOffset;
                }

                // The region covers the item bounds so that outline offsets and scrolled text are
                // cut off at its edges. It is deselected and deleted before the HDC is released.
                var clipRegion = GDINativeMethods.CreateRectRgn(Left, Top, Left + Width, Top + Height);

                GDINativeMethods.SelectClipRgn(gDC, clipRegion);

                // draw a 'black' box of text around the white text
                RECT outlineRect;

                // The raster outline uses offsets x 0..2 and y -1..1, and the real text goes at
                // (1,0), the centre of that block, one pixel in from each outline edge.
                for (int x = 0; x < 3; x++)
                {
                    for (int y = -1; y < 2; y++)
                    {
                        outlineRect = rect.OffsetNew(x, y);
                        DrawAlphaRasterText(gDC, outlineRect, OutlineColor, format);
                    }
                }

                // draw the 'white' text 1,0 from the 'black' text
                var textRect = rect.OffsetNew(1, 0);
                // Dimming applies to the text face only; the outline always uses OutlineColor.
                DrawAlphaRasterText(gDC, textRect, FontDim ? dimFontColor : FontColor, format);

                // The scroll step runs after drawing, so this frame shows the current offset and
                // the next frame shows it 2 pixels further left.
                if (Scroll)
                {
                    // adjust scroll offset
                    scrollOffset -= 2;

                    if (scrollOffset + actualWidth < Left)
                        scrollOffset = Left + Width; // reset scroll as it's left the displayable area
                }

                GDINativeMethods.SelectClipRgn(gDC, IntPtr.Zero);
                GDINativeMethods.DeleteObject(clipRegion);
            }
            finally
            {
                // ReleaseHdc runs in finally, so g becomes usable for GDI+ again even when a GDI
                // call throws.
                g.ReleaseHdc(gDC);
            }

            // draw the underline with GDI+ (after we've released our device context) as this is antialiased
            // under an internal call to DrawText as it's not antialiased
            if (FontUnderline)
                using (Pen underlinePen = new Pen(FontColor))
                    g.DrawLine(underlinePen, rect.left, rect.bottom, rect.right - 2, rect.bottom);
        }

        private void DrawAlphaRasterText(IntPtr hDC, RECT clipRect, Color textColor, uint format)
        {
            // research suggested it was possible to create a dibsection in 32bit premultiplied color mode and apply the
            // text directly to that bitmap in BitBlt. At the end of this a PARTIAL block copy is done with
            // AlphaBlend (on a per pixel alpha basis.
            var drawnSize = new Size();

            // The text bitmap is rebuilt from TextToDraw and gdiFont on every call, and drawnSize
            // receives its pixel size. A zero handle, from empty text or a zero extent, means
            // nothing is drawn.
            var hTextBmp = CreateAlphaTextBmp(TextToDraw, gdiFont,
                textColor, ref drawnSize, format);

            if (hTextBmp != IntPtr.Zero)
            {
                // The memory DC holds the text bitmap as the source for AlphaBlend.
                var hMemDC = GDINativeMethods.CreateCompatibleDC(hDC);
                var hOldMemBmp = GDINativeMethods.SelectObject(hMemDC, hTextBmp);

                if (hOldMemBmp != IntPtr.Zero)
                {
                    // AC_SRC_OVER with SourceConstantAlpha 255 and AC_SRC_ALPHA makes AlphaBlend
                    // use each pixel's own alpha. That requires the premultiplied values
                    // CreateAlphaTextBmp writes.
                    var bf = new BLENDFUNCTION
                    {
                        BlendOp = GDINativeMethods.AC_SRC_OVER,
                        BlendFlags = 0,
                        SourceConstantAlpha = 255,
                        AlphaFormat = GDINativeMethods.AC_SRC_ALPHA
                    };

                    // at this point we can draw it to our screen DC, with alpha blending.
                    GDINativeMethods.AlphaBlend(hDC,
                        clipRect.left,
                        clipRect.top,
                        drawnSize.Width,
                        drawnSize.Height,
                        hMemDC, 0, 0, drawnSize.Width, drawnSize.Height, bf);

                    // clear up GDI resources.
                    GDINativeMethods.SelectObject(hMemDC, hOldMemBmp);
                    // The bitmap is deleted only after the previous bitmap has been reselected,
                    // because GDI cannot delete a bitmap that is still selected into a DC.
                    GDINativeMethods.DeleteObject(hTextBmp);
                    GDINativeMethods.DeleteDC(hMemDC);
                }
            }
        }

        private static unsafe IntPtr CreateAlphaTextBmp(string text, IntPtr font,
            Color color, ref Size drawnSize, uint format)
        {
            // text must be non-null; Draw already returns early on null, so only the empty-string
            // case is handled here.
            var aLen = text.Length;

            if (aLen <= 0)
                return IntPtr.Zero;

            // A memory DC compatible with the screen is used both to measure the text and to
            // render it into the DIB.
            var hMemDC = GDINativeMethods.CreateCompatibleDC(IntPtr.Zero);
            var hOldMemFont = GDINativeMethods.SelectObject(hMemDC, font);
            var hTextBmp = IntPtr.Zero;

            var r = new RECT(0, 0, 0, 0);

            // calculate the size, and offsets required to center the text and outline.
            GDINativeMethods.DrawText(hMemDC, text, aLen, ref r, format | GDINativeMethods.DT_CALCRECT);
            // DT_CALCRECT only measures: r grows from (0,0,0,0) to the text extent, which becomes
            // both the size returned to the caller and the size of the bitmap.
            drawnSize.Width = r.width;
            drawnSize.Height = r.height;

            // A zero width or height skips bitmap creation, so hTextBmp stays IntPtr.Zero and the
            // caller draws nothing.
            if ((r.width > 0) && (r.height > 0))
            {
                // write our 32bit per pixel, rgb,a bytes into our temp bitmap memory
                // size.
                var bitmapHeader = new BITMAPINFOHEADER();
                bitmapHeader.biSize = Marshal.SizeOf(bitmapHeader); // this is the sizeof(BITMAPINFOHEADER)
                bitmapHeader.biWidth = r.width;
                // A positive height makes a bottom-up DIB. The loop below treats every pixel
                // alike, so row order does not matter, and 32-bit rows need no padding, so walking
                // width*height pixels covers the bitmap exactly.
                bitmapHeader.biHeight = r.height;
                bitmapHeader.biPlanes = 1;
                bitmapHeader.biBitCount = 32;
                bitmapHeader.biCompression = 0;// BI_RGB;

                var bitmapInfo = new BITMAPINFO();
                bitmapInfo.bmiHeader = bitmapHeader;

                IntPtr bits;

                // bits receives a pointer to the DIB's pixel memory, which the unsafe loop below
                // reads and rewrites in place.
                hTextBmp = GDINativeMethods.CreateDIBSection(hMemDC, ref bitmapInfo, 0, out bits, IntPtr.Zero, 0);
                var hOldMemBmp = GDINativeMethods.SelectObject(hMemDC, hTextBmp);

                if (hOldMemBmp != IntPtr.Zero)
                {
                    // make RGB = 0 avoid the trap /reset by CreateDib
                    var textColor = Color.FromArgb(
                      color.R >= 1 ? color.R : 1,
                      color.G >= 1 ? color.G : 1,
                      color.B >= 1 ? color.B : 1);

                    // Each text channel is at least 1 while the background is painted opaque with
                    // colour 0, so every text pixel has a non-zero blue byte. The loop relies on
                    // that to tell text from background.
                    GDINativeMethods.SetTextColor(hMemDC, ColorTranslator.ToWin32(textColor));
                    
                    GDINativeMethods.SetBkColor(hMemDC, 0);
                    GDINativeMethods.SetBkMode(hMemDC, GDINativeMethods.OPAQUE);
                    // The rect was already sized by the measuring pass.
                    GDINativeMethods.DrawText(hMemDC, text, aLen, ref r, format | GDINativeMethods.DT_NOCLIP);

                    var bits2 = (byte*)bits.ToPointer();

                    // The same clamping to at least 1 is applied to the premultiply inputs, so
                    // text pixels keep the colour actually rendered above.
                    var r2 = color.R;
                    if (r2 == 0)
                    {
                        r2 = 1;
                    }

                    var g2 = color.G;
                    if (g2 == 0)
                    {
                        g2 = 1;
                    }

                    var b2 = color.B;
                    if (b2 == 0)
                    {
                        b2 = 1;
                    }

                    // for DIBSECTION here, the BITMAPAPINFO is bottom->top.

                    // 32 bitpp is 4 * 8
                    for (var h = 0; h < bitmapHeader.biHeight; h++)
                    {
                        // Only the first byte of each pixel, the blue channel, is tested. Any
                        // non-zero value makes the pixel fully opaque (alpha 255) and zero makes
                        // it fully transparent, so edges are hard. Premultiplying then shifts by
                        // 8: blue 200 gives 200*255 >> 8 = 199, and a mask of 0 zeroes every
                        // channel.
                        for (var w = 0; w < bitmapHeader.biWidth; w++)
                        {
                            // mask over the top of 'is on' or 'is off'
                            var mask = (byte)((*bits2) > 0 ? 255 : 0);
                            
                            // premultiply alpha
                            *bits2++ = (byte)((b2 * mask) >> 8);
                            *bits2++ = (byte)((g2 * mask) >> 8);
                            *bits2++ = (byte)((r2 * mask) >> 8);
                            *bits2++ = mask; // mov upper alpha channel
                        }
                    }

                    // The previous bitmap is restored so the DC can be deleted while the DIB
                    // survives; the caller owns hTextBmp and deletes it after blending.
                    GDINativeMethods.SelectObject(hMemDC, hOldMemBmp);
                }

                GDINativeMethods.SelectObject(hMemDC, hOldMemFont);
            }

            // The memory DC is deleted on every path that created it. The returned bitmap is
            // either IntPtr.Zero or a finished premultiplied DIB.
            GDINativeMethods.DeleteDC(hMemDC);

            return hTextBmp;
        }

        private void DrawTextRasterNoOutline(System.Drawing.Graphics g, IDataRouter dataRouter, ref RECT rect)
        {
            // The font setup is the same as the outline variant: a GDI font cached in gdiFont and
            // built from the face name with bold and italic only.
            var gdiWeight = FontBold == true ? 700 : 0;
            var gdiItalic = FontItalic == true ? 1U : 0U;
            uint format = GDINativeMethods.DT_NOPREFIX;

            if (gdiFont == IntPtr.Zero)
            {
                gdiFont = GDINativeMethods.CreateFont(0, 0, 0, 0, gdiWeight, gdiItalic,
                                            0, 0, 0, 0, 0, FontQuality.PROOF_QUALITY, 0, FontName);
            }

            if (backgroundBrush == null)
                backgroundBrush = new SolidBrush(BackgroundColor);

            try
            {
                // draw a clear rectangle over the region we want to display text in
                g.FillRectangle(backgroundBrush, new RectangleF(Left, Top, Width, Height));
            }
            catch (OverflowException E)
            {
                throw new Exception(string.Format("{0}, {1}, {2}, {3}, {4}", Left, Top, Width, Height, FontName), E);
            }

            // textHeight is declared outside the try because it is used after the measuring HDC
            // has been released.
            int textHeight;
            var gDC = g.GetHdc();
            try
            {
                // TextRenderer calls DrawText() which is DT_TOP/DT_LEFT aligned only
                // We use the raw DrawText() function so we can specify more flags as
                // we need DT_CALCRECT which returns the pixel area used by the text.
                GDINativeMethods.SetGraphicsMode(gDC, GraphicsMode.GM_ADVANCED);

                if (GDINativeMethods.GetMapMode(gDC) != 1)
                    GDINativeMethods.SetMapMode(gDC, 1);

                GDINativeMethods.SelectObject(gDC, gdiFont);

                // The alignment flags are set before measuring so the DT_CALCRECT extent reflects
                // the same line layout that DrawAlphaRasterText will render.
                switch (Alignment)
                {
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        format |= GDINativeMethods.DT_CENTER;
                        break;

                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        format |= GDINativeMethods.DT_RIGHT;
                        break;

                    default:
                        format |= GDINativeMethods.DT_LEFT;
                        break;
                }

                // This HDC is used only to measure; drawing happens later on a freshly acquired
                // HDC, after the rectangle has been placed.
                textHeight = GDINativeMethods.DrawText(gDC, TextToDraw, -1, ref rect, format | GDINativeMethods.DT_CALCRECT);
            }
            finally
            {
                g.ReleaseHdc(gDC);
            }

            // Without an outline, no padding is added: a measured extent of 60 x 16 sizes the item
            // to exactly 60 x 16.
            if (Height == -1 || Width == -1)
            {
                if (Width != (rect.right - rect.left))
                    Width = (rect.right - rect.left);

                if (Height != (rect.bottom - rect.top))
                    Height = (rect.bottom - rect.top);

                scrollOffset = Left;
            }

            actualWidth = rect.right - rect.left;

            // The placement arithmetic is identical to the outline variant: the bottom and middle
            // rows use textHeight, and the centre and right columns use the measured width.
            switch (Alignment)
            {
                case ContentAlignment.BottomCenter:
                    rect = new RECT(Left + (Width / 2) - (rect.width / 2), Top + Height - textHeight, Left + (Width / 2) - (rect.width / 2) + rect.width, Top + Height);
                    break;

                case ContentAlignment.BottomLeft:
                    rect = new RECT(Left, Top + Height - textHeight, Left + Width, Top + Height);
                    break;

                case ContentAlignment.BottomRight:
                    rect = new RECT(Left + Width - rect.width, Top + Height - textHeight, Left + Width, Top + Height);
                    break;

                case ContentAlignment.MiddleCenter:
                    rect = new RECT(Left + (Width / 2) - (rect.width / 2), Top + (Height / 2) - (textHeight / 2), Left + (Width / 2) - (rect.width / 2) + rect.width, Top + (Height / 2) + (textHeight / 2));
                    break;

                case ContentAlignment.MiddleLeft:
                    rect = new RECT(Left, Top + (Height / 2) - (textHeight / 2), Left + Width, Top + (Height / 2) + (textHeight / 2));
                    break;

                case ContentAlignment.MiddleRight:
                    rect = new RECT(Left + Width - rect.width, Top + (Height / 2) - (textHeight / 2), Left + Width, Top + (Height / 2) + (textHeight / 2));
                    break;

                case ContentAlignment.TopLeft:
                    rect = new RECT(Left, Top, Left + Width, Top + Height);
                    break;

                case ContentAlignment.TopCenter:
                    rect = new RECT(Left + (Width / 2) - (rect.width / 2), Top, Left + (Width / 2) - (rect.width / 2) + rect.width, Top + Height);
                    break;

                case ContentAlignment.TopRight:
                    rect = new RECT(Left + Width - rect.width, Top, Left + Width, Top + Height);
                    break;

                default:
                    rect = new RECT(Left, Top, Left + Width, Top + Height);
                    break;
            }

            // Scroll mode always uses FontColor, even when FontDim is set, and advances the offset
            // after drawing, as the other paths do.
            if (Scroll)
            {
                // text can only scroll from right to left at this point
                rect.left = scrollOffset;

                gDC = g.GetHdc();
                try
                {
                    var clipRegion = GDINativeMethods.CreateRectRgn(Left, Top, Left + Width, Top + Height);
                    GDINativeMethods.SelectClipRgn(gDC, clipRegion);

                    DrawAlphaRasterText(gDC, rect, FontColor, format);

                    GDINativeMethods.SelectClipRgn(gDC, IntPtr.Zero);
                    GDINativeMethods.DeleteObject(clipRegion);
                }
                finally
                {
                    g.ReleaseHdc(gDC);
                }

                // adjust scroll offset
                scrollOffset -= 2;

                // The same wrap rule as the other paths applies: once the text's right end passes
                // Left, it restarts at Left + Width.
                if (scrollOffset + actualWidth < Left)
                    scrollOffset = Left + Width; // reset scroll as it's left the displayable area
            }
            else
            {
                gDC = g.GetHdc();
                try
                {
                    var clipRegion = GDINativeMethods.CreateRectRgn(Left, Top, Left + Width, Top + Height);
                    GDINativeMethods.SelectClipRgn(gDC, clipRegion);

                    // Without scrolling, the text is drawn once at the aligned rectangle, dimmed
                    // when FontDim is set.
                    DrawAlphaRasterText(gDC, rect, FontDim ? dimFontColor : FontColor, format);

                    GDINativeMethods.SelectClipRgn(gDC, IntPtr.Zero);
                    GDINativeMethods.DeleteObject(clipRegion);
                }
                finally
                {
                    g.ReleaseHdc(gDC);
                }
            }

            // draw the underline with GDI+ (after we've released our device context) as this is antialiased
            // under an internal call to DrawText as it's not antialiased
            if (FontUnderline)
                using (Pen underlinePen = new Pen(FontColor))
                    g.DrawLine(underlinePen, rect.left, rect.bottom, rect.right - 2, rect.bottom);

            // No GDI+ clip was set on this path, but ResetClip still clears any clip g already
            // had.
            g.ResetClip();
        }

        private void DrawTextGdiPlusNoOutline(System.Drawing.Graphics g, IDataRouter dataRouter, out RECT rect)
        {
            // set anti-aliasing on for larger fonts
            if (FontSize > AntiAliasThreshold)
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
            else
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

            // This path uses AntiAlias for sizes above the threshold, while the outline path uses
            // AntiAliasGridFit. The font is built lazily here just as in the outline path.
            if (fontToUse == null)
            {
                var style = FontStyle.Regular;

                if (FontBold)
                    style |= FontStyle.Bold;

                if (FontUnderline)
                    style |= FontStyle.Underline;

                if (FontItalic)
                    style |= FontStyle.Italic;

                fontToUse = new Font(FontName, FontSize, style);
            }

            if (fontBrush == null)
                fontBrush = new SolidBrush(FontColor);

            if (dimFontBrush == null)
                dimFontBrush = new SolidBrush(dimFontColor);

            if (backgroundBrush == null)
                backgroundBrush = new SolidBrush(BackgroundColor);

            // The StringFormat is built as in the outline path: typographic base, with LineLimit,
            // NoClip and NoWrap cleared before alignment and wrapping flags are applied.
            var format = new StringFormat(System.Drawing.StringFormat.GenericTypographic)
            {
                Trimming = StringTrimming.None
            };
            // clear all flags
            format.FormatFlags &= ~StringFormatFlags.LineLimit;
            format.FormatFlags &= ~StringFormatFlags.NoClip;
            format.FormatFlags &= ~StringFormatFlags.NoWrap;

            // the format for DataFormat needs to be different to get word wrapping to kick in.
            if (this is DataTextTemplateItem)
            {
                if (DataFormat != TemplateDataFormat.Rtf)
                    format.FormatFlags |= StringFormatFlags.NoWrap;
            }

            switch (Alignment)
            {
                case ContentAlignment.TopLeft:
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Near; break;

                case ContentAlignment.TopCenter:
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Near; break;

                case ContentAlignment.TopRight:
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Near; break;

                case ContentAlignment.MiddleLeft:
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center; break;

                case ContentAlignment.MiddleCenter:
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center; break;

                case ContentAlignment.MiddleRight:
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Center; break;

                case ContentAlignment.BottomLeft:
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Far; break;

                case ContentAlignment.BottomCenter:
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Far; break;

                case ContentAlignment.BottomRight:
                    format.Alignment = StringAlignment.Far;
                    format.LineAlignment = StringAlignment.Far; break;
            }

            // needed to determine editing size
            var textExtent = g.MeasureString(TextToDraw, fontToUse, new PointF(Left, Top), format);

            // The padding here is 1, added after truncation: 57.6 x 20.3 measures as 58 x 21.
            if (Height == -1 || Width == -1)
            {
                if (Width != (int)(textExtent.Width) + 1)
                    Width = (int)(textExtent.Width) + 1;

                if (Height != (int)(textExtent.Height) + 1)
                    Height = (int)(textExtent.Height) + 1;

                scrollOffset = Left;
            }

            // Like the other paths, this stores the unpadded width used to decide when the
            // scrolling text has fully left the item.
            actualWidth = (int)(textExtent.Width);

            rect = new RECT(Left, Top, Left + Width, Top + Height);

            var outerRectangle = new RectangleF(Left, Top, Width, Height);
            g.SetClip(outerRectangle);

            // draw a clear rectangle over the region we want to display text in
            g.FillRectangle(backgroundBrush, outerRectangle);

            // Scrolling uses the same layout rectangle, anchored at the right edge, as the outline
            // path, but draws the text once with no outline offsets.
            if (Scroll)
            {
                // scroll text can only support left to right

                // turn off word wrapping
                format.FormatFlags |= StringFormatFlags.NoWrap | StringFormatFlags.NoClip;

                // create a rectangle that can scroll the text out of
                var textRectangle = new RectangleF(scrollOffset, outerRectangle.Top, outerRectangle.Width + (Left - scrollOffset), outerRectangle.Height);

                g.DrawString(TextToDraw, fontToUse, fontBrush, textRectangle, format);

                // adjust scroll offset
                scrollOffset -= 2;

                if (scrollOffset + actualWidth < Left)
                    scrollOffset = Left + Width; // reset scroll as it's left the displayable area
            }
            else // no scrolling
            {

                // Non-scrolling text fills the whole item rectangle and is aligned by the
                // StringFormat set above.
                if (FontDim)
                    g.DrawString(TextToDraw, fontToUse, dimFontBrush, outerRectangle, format);
                else
                    g.DrawString(TextToDraw, fontToUse, fontBrush, outerRectangle, format);
            }

            // This clears the clip set for the item and disposes the per-call StringFormat, as the
            // outline path does.
            g.ResetClip();
            format.Dispose();
        }

        private void DrawRichTextGdiPlusNoOutline(System.Drawing.Graphics g, IDataRouter dataRouter, out RECT rect)
        {
            // set anti-aliasing on for larger fonts
            if (FontSize > AntiAliasThreshold)
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
            else
                g.TextRenderingHint = TextRenderingHint.SingleBitPerPixel;

            string fontName;
            RTFFont rtfFont;

            if (fontToUse == null)
            {
                var style = FontStyle.Regular;

                if (FontBold)
                    style |= FontStyle.Bold;

                if (FontUnderline)
                    style |= FontStyle.Underline;

                if (FontItalic)
                    style |= FontStyle.Italic;

                fontToUse = new Font(FontName, FontSize, style);
            }

            // Spaces are removed and the name is parsed case-insensitively as an RTFFont member,
            // so "Times New Roman" is tried as "TimesNewRoman". Any failure falls back to
            // default(RTFFont).
            fontName = FontName.Replace(" ", "");

            try
            {
                rtfFont = (RTFFont)Enum.Parse(typeof(RTFFont), fontName, true);
            }
            catch (Exception)
            {
                rtfFont = default(RTFFont);
            }

            if (fontBrush == null)
                fontBrush = new SolidBrush(FontColor);

            if (dimFontBrush == null)
                dimFontBrush = new SolidBrush(dimFontColor);

            if (backgroundBrush == null)
                backgroundBrush = new SolidBrush(BackgroundColor);

            // The text is split at the first colon: "user: hi @team #news" gives i = 4, namePart
            // "user:" and msgPart " hi @team #news". Without a colon, i is -1, namePart is empty,
            // and the whole text becomes the message.
            var i = TextToDraw.IndexOf(':');

            var namePart = TextToDraw.Substring(0, i + 1);
            var msgPart = TextToDraw.Substring(i + 1);
            var parts = new List<Tuple<string, int>>();

            foreach (var word in msgPart.Split(' '))
            {
                int mode;

                // Only the first character decides the mode: 1 for words starting with @, 2 for #
                // and 0 otherwise. In the example above, Split(' ') yields "", "hi", "@team" and
                // "#news" with modes 0, 0, 1 and 2.
                if (word.StartsWith("@"))
                    mode = 1;
                else if (word.StartsWith("#"))
                    mode = 2;
                else
                    mode = 0;

                parts.Add(new Tuple<string, int>(word, mode));
            }

            RTFBuilder sb = new RTFBuilder();

            // The first call sets size, font and colour without appending text; the name part,
            // colon included, is then appended in bold.
            sb.FontSize(fontSize).Font(rtfFont).ForeColor(FontColor);
            sb.FontSize(fontSize).Font(rtfFont).ForeColor(FontColor).FontStyle(FontStyle.Bold).Append(namePart);

            // Each word is appended with one trailing space, so an empty word from a leading space
            // becomes a single space and the markup ends with a space. @ words use CadetBlue and #
            // words use Chocolate.
            foreach (var p in parts)
            {
                var mode = p.Item2;

                switch (mode)
                {
                    case 1:
                        sb.FontSize(fontSize).Font(rtfFont).ForeColor(Color.CadetBlue).AppendFormat("{0} ", p.Item1); break;

                    case 2:
                        sb.FontSize(fontSize).Font(rtfFont).ForeColor(Color.Chocolate).AppendFormat("{0} ", p.Item1); break;

                    default:
                        sb.FontSize(fontSize).Font(rtfFont).ForeColor(FontColor).AppendFormat("{0} ", p.Item1); break;
                }
            }

            // This path never auto-sizes: Width and Height are used as they are, and the whole
            // item rectangle is reported to Draw for the strikeout.
            rect = new RECT(Left, Top, Left + Width, Top + Height);
            var outerRectangle = new Rectangle(Left, Top, Width, Height);
            g.SetClip(outerRectangle);

            // draw a clear rectangle over the region we want to display text in
            g.FillRectangle(backgroundBrush, outerRectangle);

            // The clip set above stays active while the markup is drawn and is cleared right
            // after.
            RtfTextDrawer.DrawRtfText(g, sb.ToString(), outerRectangle, fontToUse, FontColor, BackgroundColor);
            g.ResetClip();
        }

        public override string ToString()
        {
            // A fixed label, independent of the text or the chosen drawing route.
            return "Static Text";
        }

        // this can be subclassed, any overrides need to chain down to this method
        protected override void Dispose(bool isDisposing)
        {
            // isDisposed is set only on the disposing path, so managed GDI+ objects are released
            // at most once through Dispose(true).
            if (!isDisposed)
            {
                if (isDisposing)
                {
                    // get rid of managed resources
                    fontToUse?.Dispose();
                    fontBrush?.Dispose();
                    dimFontBrush?.Dispose();
                    backgroundBrush?.Dispose();
                    outlineBrush?.Dispose();
                    isDisposed = true;
                }

                // get rid of unmanaged resources
                GDINativeMethods.DeleteObject(gdiFont);
                // The GDI font handle is unmanaged, so it is deleted on both the disposing and
                // finalizing paths and then zeroed.
                gdiFont = IntPtr.Zero;

                base.Dispose(isDisposing);
            }
        }
        #endregion Methods

        #region Constants

        /// <summary>
        /// Sizes strictly above 16 get anti-aliased text, and 16 or below gets SingleBitPerPixel:
        /// FontSize 16 draws aliased, 17 draws smoothed.
        /// </summary>
        private const int AntiAliasThreshold = 16;

        #endregion Constants

        #region Variables

        /// <summary>
        /// A native handle is never serialized; after deserialization it is IntPtr.Zero and the
        /// raster paths recreate it when they next run.
        /// </summary>
        [NonSerialized]
        private IntPtr gdiFont = IntPtr.Zero;
        private static Size proposedSize = new Size(int.MaxValue, int.MaxValue);
        /// <summary>
        /// This is the measured text width without padding; each draw path rewrites it, and the
        /// scroll wrap test compares against it.
        /// </summary>
        private int actualWidth;

        /// <summary>
        /// When true, every plain-text path draws in marquee mode and advances scrollOffset on each
        /// Draw.
        /// </summary>
        protected bool Scroll;
        /// <summary>
        /// In scroll mode this is the x coordinate of the text's left edge. The Left setter and
        /// auto-sizing reset it to Left, each scrolling draw subtracts 2, and it wraps to Left +
        /// Width.
        /// </summary>
        private int scrollOffset;
        protected string _textToDraw;

        [NonSerialized]
        private SolidBrush backgroundBrush;
        private Color backgroundColor;
        [NonSerialized]
        private SolidBrush dimFontBrush;
        /// <summary>
        /// Missing from older serialized data, in which case it stays default(Color) until
        /// FontColor is assigned a different value.
        /// </summary>
        [OptionalField(VersionAdded = 3)]
        private Color dimFontColor;

        private bool fontBold;
        [NonSerialized]
        private SolidBrush fontBrush;
        private Color fontColor;

        /// <summary>
        /// Missing from older serialized data, in which case it comes back false and text draws
        /// undimmed.
        /// </summary>
        [OptionalField(VersionAdded = 4)]
        private bool fontDim;

        private bool fontItalic;
        private string fontName;
        private int fontSize;
        /// <summary>
        /// Not serialized, so strikeout is always off after deserialization.
        /// </summary>
        [NonSerialized]
        private bool fontStrikeout;
        [NonSerialized]
        private Font fontToUse;
        private bool fontUnderline;

        private bool isDisposed;

        [NonSerialized]
        private SolidBrush outlineBrush;
        /// <summary>
        /// Missing from older serialized data, in which case it stays default(Color), which Draw
        /// treats as having no outline.
        /// </summary>
        [OptionalField(VersionAdded = 5)]
        private Color outlineColor;

        #endregion Variables
    }
}
