/*
 * Renders text items on a black frame and judges them by the bounding boxes and counts of their
 * ink. It covers auto-sizing in edit mode, alignment, outline, dim, underline and strikeout, and
 * bitmap-font sizes and underline placement. It also covers chat text split into runs. Lit and
 * Blue sort anti-aliased pixels by their dominant channel, so edges count as ink.
 */
using System;
using System.Drawing;
using Welvanix.DisplayLink.Graphics.Templates;
using Xunit;
using static Frames;

public class TextItemTests
{
    private static bool Blue(Color c) => c.B > c.R;
    private static readonly Color Dim = Color.FromArgb(189, 189, 0);   // Yellow at three quarters

    /// <summary>
    /// Every variant shares a fixed 100 x 30 box at (10, 5), so alignment and decorations can only
    /// move ink inside x = 10 to 110.
    /// </summary>
    private static Bitmap Static(Action<TextTemplateItem> setup)
    {
        var item = new TextTemplateItem { FontName = "Arial", FontSize = 10, FontColor = Color.Yellow, TextToDraw = "HI", Left = 10, Top = 5, Width = 100, Height = 30 };
        setup(item);
        return RenderEdit(item);
    }

    [Fact]
    public void StaticText_AutoSizesToItsTextInEditModeOnly()
    {
        var item = new TextTemplateItem { EditMode = true, FontName = "Arial", FontSize = 10, FontColor = Color.Yellow, TextToDraw = "Hello", Left = 10, Top = 5 };
        // With EditMode set and no size given, rendering sets Width and Height from the text; the
        // checks allow under 6 pixels of slack across.
        var ink = Ink(RenderEdit(item), Lit);

        Assert.True(item.Width >= ink.Width && item.Width < ink.Width + 6, $"{item.Width} for {ink}");
        Assert.True(item.Height >= ink.Height && item.Height < 30, $"{item.Height} for {ink}");
        Assert.True(ink.Left >= 10 && ink.Right <= 10 + item.Width);

        // Outside edit mode the set size stays, and a zero width shows nothing.
        var live = new TextTemplateItem { FontName = "Arial", FontSize = 10, FontColor = Color.Yellow, TextToDraw = "Hello" };
        // Without edit mode the zero width is kept, and nothing is drawn.
        Assert.Equal(Rectangle.Empty, Ink(RenderEdit(live), Lit));
        Assert.Equal(0, live.Width);
    }

    [Fact]
    public void StaticText_AlignmentOutlineDimUnderlineAndStrikeout()
    {
        // Right alignment puts all ink past x = 60, while left alignment keeps it between 10 and
        // 60.
        Assert.True(Ink(Static(i => i.Alignment = ContentAlignment.MiddleRight), Lit).Left > 60);
        var left = Ink(Static(i => { }), Lit);
        Assert.True(left.Left >= 10 && left.Right < 60);

        // The outline is the text in OutlineColor around the fill.
        var outlined = Static(i => i.OutlineColor = Color.Blue);
        var outline = Ink(outlined, Blue);
        // The outline ink encloses the fill ink and is wider than the unoutlined text.
        Assert.True(outline.Contains(Ink(outlined, Lit)) && outline.Width > left.Width, $"{outline} {left}");

        var dimmed = Static(i => i.FontDim = true);
        // Dimming replaces the yellow with its three-quarter shade: no pure yellow pixel is left.
        Assert.Equal(0, Count(dimmed, Color.Yellow));
        Assert.True(Count(dimmed, Dim) > 0);

        Assert.True(Ink(Static(i => i.FontUnderline = true), Lit).Bottom > left.Bottom);

        // The strikeout crosses the whole item, not just the text.
        var struck = Ink(Static(i => i.FontStrikeout = true), Lit);
        // Bounds of 11 and 108 allow a pixel or two inside the item's 10 to 110 span.
        Assert.True(struck.Left <= 11 && struck.Right >= 108, struck.ToString());
    }

    [Fact]
    public void BitmapFontText_AutoSizesToTheMeasuredTextPlusTwoWithOutline()
    {
        var plain = new TextTemplateItem { EditMode = true, FontName = "DisplayLink 5x7", TextToDraw = "Hello" };
        RenderEdit(plain);
        // "Hello" in this font measures 30 x 8, which becomes the item's size; an outline adds 2
        // in each direction, giving 32 x 10.
        Assert.Equal(new Size(30, 8), new Size(plain.Width, plain.Height));

        var outlined = new TextTemplateItem { EditMode = true, FontName = "DisplayLink 5x7", TextToDraw = "Hello", OutlineColor = Color.Blue };
        RenderEdit(outlined);
        Assert.Equal(new Size(32, 10), new Size(outlined.Width, outlined.Height));
    }

    [Fact]
    public void BitmapFontText_UnderlineFollowsTheAlignedText()
    {
        // The stand-in draws no glyphs, so the only ink in FontColor is the underline.
        Rectangle Underline(ContentAlignment alignment, Color outline, bool autoSize = false)
        {
            // Top stays 0, and without auto-size the item is 100 x 20 at Left 10; only the
            // underline is drawn in FontColor.
            var item = new TextTemplateItem
            {
                EditMode = autoSize, FontName = "DisplayLink 5x7", FontColor = Color.Yellow, FontUnderline = true,
                OutlineColor = outline, Alignment = alignment, TextToDraw = "Hello", Left = 10
            };
            if (!autoSize)
            {
                item.Width = 100;
                item.Height = 20;
            }
            return Ink(RenderEdit(item), Color.Yellow);
        }

        // "Hello" is 30 px wide, 8 high; the line ends 2 px short of the rect's right edge.
        Assert.Equal(new Rectangle(45, 14, 29, 1), Underline(ContentAlignment.MiddleCenter, Color.Transparent));
        // Centred: x = 10 + (100 - 30) / 2 = 45 and the line sits at the text bottom, (20 - 8) / 2
        // + 8 = 14; an outline does not move it.
        Assert.Equal(new Rectangle(45, 14, 29, 1), Underline(ContentAlignment.MiddleCenter, Color.Blue));
        // Bottom aligned, the text spans rows 12 to 20 and the line lies on row 20; right aligned,
        // x = 10 + 100 - 30 = 80.
        Assert.Equal(new Rectangle(45, 20, 29, 1), Underline(ContentAlignment.BottomCenter, Color.Transparent));
        Assert.Equal(new Rectangle(80, 14, 29, 1), Underline(ContentAlignment.MiddleRight, Color.Transparent));
        // Left aligned, the line runs from the item's left edge across 99 pixels rather than only
        // under the text.
        Assert.Equal(new Rectangle(10, 14, 99, 1), Underline(ContentAlignment.MiddleLeft, Color.Transparent));
        // Auto-sized to 30 x 8, the centred text starts at Left 10, and the line lies at row 8.
        Assert.Equal(new Rectangle(10, 8, 29, 1), Underline(ContentAlignment.MiddleCenter, Color.Transparent, true));
    }

    [Fact]
    public void ChatText_BoldSenderAndColouredTagsInTheirOwnRuns()
    {
        var router = new TestRouter();
        // Marking CHAT as Rtf makes the item format it as chat: the sender before ':' in FontColor
        // bold, "#..." in Chocolate and "@..." in CadetBlue.
        router.RtfCodes.Add("CHAT");
        var item = new DataTextTemplateItem { Code = "CHAT", FontName = "Arial", FontSize = 12, FontColor = Color.Yellow, Left = 2, Top = 2, Width = 200, Height = 30 };

        router.Values["CHAT"] = "Coach: #Coach @Team";
        var frame = RenderEdit(item, router, 220, 40);
        Rectangle sender = Ink(frame, Color.Yellow), tag = Ink(frame, Color.Chocolate), team = Ink(frame, Color.CadetBlue);
        // The three runs are laid out left to right with no overlap.
        Assert.True(sender.Left < tag.Left && tag.Right < team.Left, $"{sender} {tag} {team}");
        // Bold strokes fill twice the pixels: the sender's style does not carry over to "#Coach".
        Assert.True(Count(frame, Color.Yellow) > 2 * Count(frame, Color.Chocolate));

        // With no ':' the whole line is message, in FontColor and regular.
        router.Values["CHAT"] = "Coach #Coach";
        frame = RenderEdit(item, router, 220, 40);
        // Without a colon "Coach" is regular yellow text, so its pixel count stays close to that
        // of the same word in Chocolate.
        Assert.True(Count(frame, Color.Yellow) < 1.5 * Count(frame, Color.Chocolate));
    }
}
