/*
 * xUnit tests that render single template items through the Frames helpers, with a TestRouter
 * supplying values, defaults, bitmaps and RTF codes. Each test then checks either what the item
 * took from the router or where ink landed in the frame. They cover data text (live, edit and
 * custom defaults, scrolling, cast flags), character text, data graphic scaling and cache
 * replacement, data shape markers, and the descriptions each kind gives. Several tests reuse one
 * item across renders, so state carried from frame to frame is observed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Welvanix.DisplayLink.Graphics.Templates;
using Welvanix.DisplayLink.Interfaces.DataInput;
using Xunit;
using static Frames;

public class DataItemTests
{
    [Fact]
    public void DataText_ShowsLiveValueEditDefaultOrCustomDefault()
    {
        var router = new TestRouter();
        router.Values["SCORE"] = "5½";
        router.Defaults["SCORE"] = "00";
        // The item is built without DataFormat, so the Rtf asserted below can only come from the
        // router once RtfCodes lists SCORE.
        router.RtfCodes.Add("SCORE");
        var item = new DataTextTemplateItem { Code = "SCORE", FontName = "Arial", FontSize = 10, FontColor = Color.Yellow, Width = 50, Height = 20 };

        RenderEdit(item, router);
        Assert.Equal("5½", item.TextToDraw);
        Assert.Equal(TemplateDataFormat.Rtf, item.DataFormat);

        // This is the same item in edit mode, and now the router's default replaces the live
        // value.
        item.EditMode = true;
        RenderEdit(item, router);
        Assert.Equal("00", item.TextToDraw);

        // With DisplayCustomDefault set, and still in edit mode, TextToDraw keeps the text
        // assigned here instead of the router default.
        item.DisplayCustomDefault = true;
        item.TextToDraw = "custom";
        RenderEdit(item, router);
        Assert.Equal("custom", item.TextToDraw);

        // DisplayLink fonts have no half glyph.
        var bitmapFont = new DataTextTemplateItem { Code = "SCORE", FontName = "DisplayLink 5x7" };
        // This item is not in edit mode, so it shows the live "5½", written as "5.5".
        RenderEdit(bitmapFont, router);
        Assert.Equal("5.5", bitmapFont.TextToDraw);
    }

    [Fact]
    public void DataText_ScrollsWhileTheQueueSaysTrue()
    {
        var router = new TestRouter();
        router.Values["CORE_QM"] = "Hi";
        var raster = new DataTextTemplateItem { Code = "CORE_QM", FontName = "DisplayLink 5x7", FontColor = Color.Yellow, FontUnderline = true, Left = 20, Width = 40, Height = 10 };
        // Renders the item frames times in a row and records the left edge of lit ink in each, so
        // scrolling shows as a changing x.
        List<int> Starts(DataTextTemplateItem item, int frames) =>
            Enumerable.Range(0, frames).Select(i => Ink(RenderEdit(item, router), Lit).Left).ToList();

        // Lower-case "true" does not scroll: both frames start at Left 20.
        router.Values["CORE_QM_SCROLL"] = "true";
        Assert.Equal(new[] { 20, 20 }, Starts(raster, 2));

        // Two pixels a frame; once the 12 px text has left, it starts again past the right edge.
        router.Values["CORE_QM_SCROLL"] = "True";
        // The restart value 58 is the right edge, 20 + 40 = 60, less one 2 px step.
        Assert.Equal(new[] { 20, 18, 16, 14, 12, 10, 8, 58 }, Starts(raster, 8));

        // For the Arial item only the 2 px step between two frames is checked, not the absolute
        // start.
        var gdiPlus = new DataTextTemplateItem { Code = "CORE_QM", FontName = "Arial", FontSize = 10, FontColor = Color.Yellow, Left = 20, Width = 40, Height = 20 };
        var starts = Starts(gdiPlus, 2);
        Assert.Equal(starts[0] - 2, starts[1]);
    }

    [Fact]
    public void DataText_CastStrikesOutOrDims()
    {
        var router = new TestRouter();
        router.Values["SCBD_DV_JA"] = "Smith";
        var item = new DataTextTemplateItem { Code = "SCBD_DV_JA", FontName = "Arial", FontSize = 10, Width = 50, Height = 20 };
        (bool, bool) Cast(string cast)
        {
            // SCBD_DV_CAST is set before each render of the SCBD_DV_JA item, and the flags are
            // read afterwards.
            router.Values["SCBD_DV_CAST"] = cast;
            RenderEdit(item, router);
            return (item.FontStrikeout, item.FontDim);
        }

        // "out" sets strikeout, "fade" sets dim, "both" sets the two, and "in" clears them.
        Assert.Equal((true, false), Cast("out"));
        Assert.Equal((false, true), Cast("fade"));
        Assert.Equal((true, true), Cast("both"));
        Assert.Equal((false, false), Cast("in"));

        // In edit mode the flags keep their last values.
        Cast("both");
        item.EditMode = true;
        Assert.Equal((true, true), Cast("in"));
    }

    [Fact]
    public void CharacterText_ShowsRouterValueOrEditDefault()
    {
        var router = new TestRouter();
        router.Values["TIMER"] = "12:34";
        router.Defaults["TIMER"] = "00:00";
        var item = new CharacterTemplateItem { Code = "TIMER", FontName = "Arial", FontSize = 10, FontColor = Color.Yellow, Width = 60, Height = 20 };

        // Yellow ink must appear, so the live text was actually drawn.
        Assert.True(Count(RenderEdit(item, router), Color.Yellow) > 0);
        Assert.Equal("12:34", item.TextToDraw);
        item.EditMode = true;
        RenderEdit(item, router);
        Assert.Equal("00:00", item.TextToDraw);
    }

    [Fact]
    public void DataGraphic_ScalesTheRouterBitmapToFitCentred()
    {
        Bitmap Solid(int w, int h, Color color)
        {
            var bitmap = new Bitmap(w, h);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
                g.Clear(color);
            return bitmap;
        }
        var router = new TestRouter();
        router.Bitmaps["LOGO"] = Solid(20, 10, Color.Red);
        var item = new DataGraphicTemplateItem { Code = "LOGO", Left = 10, Top = 10, Width = 10, Height = 10 };

        // A 20x10 bitmap in a 10x10 box scales by half to 10x5. It is centred vertically, so the
        // top lands at 10 + (10 − 5) / 2, drawn at 12.
        Assert.Equal(new Rectangle(10, 12, 10, 5), Ink(RenderEdit(item, router), Color.Red));

        // A new bitmap from the router replaces the cached copy, and the old copy is freed.
        var scaled = typeof(GraphicTemplateItem).GetField("transGraphic", BindingFlags.NonPublic | BindingFlags.Instance);
        // The field is read by reflection because transGraphic is protected.
        var oldCopy = (Bitmap)scaled.GetValue(item);
        router.Bitmaps["LOGO"] = Solid(10, 20, Color.Blue);
        // A 10x20 bitmap becomes 5x10, now centred horizontally at 10 + 2.5, drawn at 12.
        Assert.Equal(new Rectangle(12, 10, 5, 10), Ink(RenderEdit(item, router), Color.Blue));
        // Reading Width of a disposed Bitmap throws ArgumentException, which shows the old copy
        // was freed.
        Assert.Throws<System.ArgumentException>(() => oldCopy.Width);

        // Moving or resizing the item places and sizes the same bitmap anew.
        item.Left = 30;
        item.Height = 20;
        // At 10 wide and 20 high the 10x20 bitmap fits exactly, leaving no scaling and no centring
        // offset.
        Assert.Equal(new Rectangle(30, 10, 10, 20), Ink(RenderEdit(item, router), Color.Blue));

        // No bitmap: the default text in edit mode, inside the box; nothing live.
        router.Bitmaps.Clear();
        router.Defaults["LOGO"] = "Logo";
        var empty = new DataGraphicTemplateItem { Code = "LOGO", Left = 10, Top = 10, Width = 30, Height = 12 };
        // Without edit mode and without a bitmap, no pixel with any red is drawn.
        Assert.Equal(Rectangle.Empty, Ink(RenderEdit(empty, router), c => c.R > 0));
        empty.EditMode = true;
        var label = Ink(RenderEdit(empty, router), c => c.R > 0);
        // The label must be non-empty and lie within the item's box at 10,10 of size 30x12.
        Assert.True(new Rectangle(10, 10, 30, 12).Contains(label) && !label.IsEmpty, label.ToString());
    }

    [Fact]
    public void DataShape_FoulDotsAndPenaltyShots()
    {
        var router = new TestRouter();
        DataShapeTemplateItem Shape(string code) =>
            new DataShapeTemplateItem { Code = code, Height = 10, FontColor = Color.Red, BackgroundColor = Color.Blue, OutlineColor = Color.Lime, Thickness = 2 };
        // The colour at the centre of each marker slot.
        int[] Slots(DataShapeTemplateItem shape, int count) =>
            Enumerable.Range(0, count).Select(i => Pixel(RenderEdit(shape, router, 60, 12), i * 11 + 5, 5)).ToArray();
        // A slot with no marker reads as black in the rendered frame.
        int red = Color.Red.ToArgb(), blue = Color.Blue.ToArgb(), none = Color.Black.ToArgb();

        var home = Shape("HomeFoulDots");
        // The width is set before any render. It is consistent with three 10 px slots one pixel
        // apart (3×10 + 2), matching the 11 px pitch that Slots samples.
        Assert.Equal(32, home.Width);
        home.EditMode = true;
        // The router holds no value or default here, yet the edit view shows two red markers and
        // one blue.
        Assert.Equal(new[] { red, red, blue }, Slots(home, 3));

        var guest = Shape("GuestFoulDots");
        router.Values["GuestFoulDots"] = "1";
        // A live value of 1 lights only the last guest slot.
        Assert.Equal(new[] { none, none, red }, Slots(guest, 3));
        router.Values["GuestFoulDots"] = "none";
        // A non-numeric value draws no markers.
        Assert.Equal(new[] { none, none, none }, Slots(guest, 3));

        var shots = Shape("PenaltyShot");
        // This matches five slots: 5×10 + 4 = 54.
        Assert.Equal(54, shots.Width);
        router.Values["PenaltyShot"] = "21x01";
        // Per character: 2 gives blue, 1 gives red, x gives nothing, 0 gives no fill at the
        // centre, and 1 gives red.
        Assert.Equal(new[] { blue, red, none, none, red }, Slots(shots, 5));
        // Unused shots are outlined only.
        Assert.Equal(Color.Lime.ToArgb(), Pixel(RenderEdit(shots, router, 60, 12), 22 + 1, 5));
        router.Values["PenaltyShot"] = "1111";
        // With "1111" the first slot stays empty, although a leading 1 drew red in "21x01".
        Assert.Equal(new[] { none }, Slots(shots, 1));
    }

    [Fact]
    public void Descriptions_NameTheRouterItemAndOneBasedRepeat()
    {
        var router = new TestRouter();
        Assert.Equal("Data Item: Clock SCORE", new DataTextTemplateItem { SourceClass = "Clock", Code = "SCORE" }.ToString(router));
        // RepeatOffset 0 shows as [1], and 2 shows as [3] below.
        Assert.Equal("Data Item: Clock SCORE [1]", new DataTextTemplateItem { SourceClass = "Clock", Code = "SCORE", RepeatOffset = 0 }.ToString(router));
        Assert.Equal("Character Item: Clock TIMER", new CharacterTemplateItem { SourceClass = "Clock", Code = "TIMER" }.ToString(router));
        Assert.Equal("Data Graphic: Team LOGO", new DataGraphicTemplateItem { SourceClass = "Team", Code = "LOGO" }.ToString(router));
        Assert.Equal("Data Item: Team FoulDots [3]", new DataShapeTemplateItem { SourceClass = "Team", Code = "FoulDots", RepeatOffset = 2 }.ToString(router));
        // Without RepeatOffset no bracket is added.
        Assert.Equal("Data Item: Team FoulDots", new DataShapeTemplateItem { SourceClass = "Team", Code = "FoulDots" }.ToString(router));
        // Static text needs no router and uses the plain ToString().
        Assert.Equal("Static Text", new TextTemplateItem().ToString());
    }
}
