/*
 * Renders templates into their Frame and checks single pixels. It covers the edit view's hatch and
 * its bounding boxes, coloured by focus and lock and scaled by zoom, plus background colour and
 * graphic. The overlay draws live router values and the demo watermark. Hit testing picks the
 * topmost item under zoom. Dots makes the data shape used throughout, with red foreground and blue
 * background, so ink can be told from boxes and hatch.
 */
using System.Collections.Generic;
using System.Drawing;
using Welvanix.DisplayLink.Graphics.Templates;
using Welvanix.DisplayLink.Interfaces.DataRouter;
using Xunit;
using static Frames;

public class TemplateRenderTests
{
    /// <summary>A caller's plain shape: drawn by nothing, boxed by nothing.</summary>
    [System.Serializable]
    public class PlainShape : ShapeTemplateItem
    {
        public override void Draw(System.Drawing.Graphics g, IDataRouter dataRouter) { }
    }

    /// <summary>
    /// Only Height is set; the box of 14 pixels wide checked below comes from the item's own width.
    /// </summary>
    public static DataShapeTemplateItem Dots(int left, int top)
    {
        return new DataShapeTemplateItem { Code = "FoulDots", Left = left, Top = top, Height = 4, FontColor = Color.Red, BackgroundColor = Color.Blue };
    }

    [Fact]
    public void EditView_DrawsHatchItemsAndBoundingBoxesScaledByZoom()
    {
        var focused = Dots(5, 5);
        var other = Dots(25, 5);
        var lockedFocused = Dots(5, 13);
        var lockedOther = Dots(25, 13);
        lockedFocused.Locked = lockedOther.Locked = true;
        var plain = new PlainShape { Left = 34, Top = 5, Width = 4, Height = 4 };
        // Zoom 2 doubles the 40 x 20 template into an 80 x 40 frame, and a transparent background
        // lets the edit hatch show.
        var template = new Template(40, 20, 2) { Background = Color.Transparent };
        template.Items.AddRange(new TemplateItem[] { focused, other, lockedFocused, lockedOther, plain });
        template.EditMode = true;

        template.Render(new List<TemplateItem> { focused, lockedFocused }, true, true);
        var frame = template.Frame;

        Assert.Equal(new Size(80, 40), frame.Size);
        Assert.Equal(Color.Red.ToArgb(), Pixel(frame, 14, 14));      // first dot, centre (7, 7) zoomed
        Assert.Equal(Color.Blue.ToArgb(), Pixel(frame, 34, 14));     // third dot in BackgroundColor
        Assert.Equal(Color.White.ToArgb(), Pixel(frame, 8, 8));      // box at (Left - 1, Top - 1) * zoom
        // Box colours by state: focused unlocked is white at (8, 8), unfocused unlocked gray at
        // (48, 8), focused locked red at (8, 24) and unfocused locked LightSalmon at (48, 24).
        Assert.Equal(Color.Gray.ToArgb(), Pixel(frame, 48, 8));
        Assert.Equal(Color.Red.ToArgb(), Pixel(frame, 8, 24));
        Assert.Equal(Color.LightSalmon.ToArgb(), Pixel(frame, 48, 24));
        Assert.Equal(Color.Gray.ToArgb(), Pixel(frame, 48 + 14 * 2, 8));  // right edge of the box, Width 14
        // No box for the plain shape: the hatch shows through, in both its colours.
        Assert.Contains(Pixel(frame, 66, 8), new[] { Color.White.ToArgb(), Color.Gray.ToArgb() });
        // Row 1 lies above every box and item, so only the hatch's two colours may appear there.
        var hatch = new HashSet<int>();
        for (int x = 0; x < 80; x++)
            hatch.Add(Pixel(frame, x, 1));
        Assert.Equal(new HashSet<int> { Color.White.ToArgb(), Color.Gray.ToArgb() }, hatch);

        // A selection rectangle touching an item marks it like a focused one.
        template.DrawSelectionRectangle = true;
        // The selection is in frame pixels: at zoom 2 it covers template point (28, 7), inside
        // `other`; with no focus list this time, the first item's box falls back to gray.
        template.Selection = new Rectangle(56, 14, 4, 4);
        template.Render(null, true, false);
        Assert.Equal(Color.White.ToArgb(), Pixel(template.Frame, 48, 8));
        Assert.Equal(Color.Gray.ToArgb(), Pixel(template.Frame, 8, 8));
    }

    [Fact]
    public void EditView_DrawsBackgroundGraphicAndNoHatchWithABackgroundColour()
    {
        // With a background colour the edit view fills with it and draws no hatch.
        var template = new Template(10, 10) { Background = Color.Navy };
        template.Render(null, false, false);
        Assert.Equal(Color.Navy.ToArgb(), Pixel(template.Frame, 5, 5));

        template.BackgroundGraphic = new Bitmap(10, 10);
        using (var g = System.Drawing.Graphics.FromImage(template.BackgroundGraphic))
            g.Clear(Color.Green);
        // The background graphic is drawn over the background colour.
        template.Render(null, false, true);
        Assert.Equal(Color.Green.ToArgb(), Pixel(template.Frame, 5, 5));
    }

    [Fact]
    public void Overlay_DrawsLiveItemsOverBlackAndTheDemoWatermark()
    {
        var router = new TestRouter();
        // The router reports one foul, so only the first dot is drawn in FontColor.
        router.Values["FoulDots"] = "1";
        var template = new Template(80, 40) { Background = Color.Transparent, DataRouter = router };
        template.Items.Add(Dots(0, 0));

        var frame = RenderOverlay(template);
        Assert.Equal(Color.Red.ToArgb(), Pixel(frame, 2, 2));
        Assert.Equal(Color.Black.ToArgb(), Pixel(frame, 7, 2));     // the router's one foul, not the edit sample
        // Counts non-black pixels below row 5, the band the four-pixel-high item at Top 0 does not
        // reach, so any count there comes from the watermark.
        int Watermark()
        {
            int count = 0;
            for (int x = 0; x < 80; x++)
                for (int y = 5; y < 40; y++)
                    if (Pixel(frame, x, y) != Color.Black.ToArgb())
                        count++;
            return count;
        }
        Assert.Equal(0, Watermark());

        router.DemoMode = true;
        RenderOverlay(template);
        Assert.True(Watermark() > 20);

        // On the overlay a transparent background stays transparent; a background graphic covers it.
        router.DemoMode = false;
        // With the overlay flag a transparent background leaves alpha 0 where nothing is drawn.
        Assert.Equal(0, RenderOverlay(template, true).GetPixel(60, 30).A);
        template.BackgroundGraphic = new Bitmap(80, 40);
        using (var g = System.Drawing.Graphics.FromImage(template.BackgroundGraphic))
            g.Clear(Color.Green);
        Assert.Equal(Color.Green.ToArgb(), Pixel(RenderOverlay(template, true), 60, 30));
        // The item is still drawn over the background graphic.
        Assert.Equal(Color.Red.ToArgb(), Pixel(template.Frame, 2, 2));
    }

    [Fact]
    public void ItemAtPoint_FindsTheTopmostItemWithZoom()
    {
        var bottom = new TextTemplateItem { Left = 0, Top = 0, Width = 10, Height = 10 };
        var top = new TextTemplateItem { Left = 5, Top = 5, Width = 10, Height = 10 };
        // Zoom 2: points are frame pixels, halved into template coordinates before testing.
        var template = new Template(40, 40, 2);
        template.Items.AddRange(new[] { bottom, top });

        // (14, 14) is template point (7, 7), inside both items; the later item in the list wins.
        Assert.Same(top, template.ItemAtPoint(new Point(14, 14)));
        Assert.Same(bottom, template.ItemAtPoint(new Point(4, 4)));
        // (30, 30) is (15, 15), the right and bottom edge of `top` (5 + 10), which still counts as
        // a hit; (17, 17) is outside both.
        Assert.Same(top, template.ItemAtPoint(new Point(30, 30)));
        Assert.Null(template.ItemAtPoint(new Point(34, 34)));
    }
}
