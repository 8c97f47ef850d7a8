/*
 * Exercises Template's editing operations: undo and redo snapshots, aligning and sizing a
 * selection, z-order, centring and spacing. Items builds text items from flat groups of four
 * numbers, and Lefts and Tops read positions back in list order for comparison. The static layout
 * methods change the given list in place, and the align and same-size methods return the edge,
 * centre or size they used.
 */
using System.Collections.Generic;
using System.Linq;
using Welvanix.DisplayLink.Graphics.Templates;
using Xunit;

public class TemplateEditTests
{
    /// <summary>
    /// Consumes four values per item (left, top, width, height), so the argument count must be a
    /// multiple of four.
    /// </summary>
    private static List<TemplateItem> Items(params int[] leftTopWidthHeight)
    {
        var items = new List<TemplateItem>();
        for (int i = 0; i < leftTopWidthHeight.Length; i += 4)
            items.Add(new TextTemplateItem { Left = leftTopWidthHeight[i], Top = leftTopWidthHeight[i + 1], Width = leftTopWidthHeight[i + 2], Height = leftTopWidthHeight[i + 3] });
        return items;
    }

    private static int[] Lefts(List<TemplateItem> items) => items.Select(i => i.Left).ToArray();
    private static int[] Tops(List<TemplateItem> items) => items.Select(i => i.Top).ToArray();

    [Fact]
    public void UndoAndRedo_RestoreItemSnapshotsBothWays()
    {
        var template = new Template(10, 10);
        template.Items.Add(new TextTemplateItem { Left = 1 });
        Assert.False(template.CanUndo());

        // The snapshot taken here holds one item at Left 1; the move and the added item after it
        // are what Undo discards and Redo brings back.
        template.SaveState();
        template.Items[0].Left = 5;
        template.Items.Add(new TextTemplateItem());

        template.Undo();
        Assert.Equal(new[] { 1 }, Lefts(template.Items));
        Assert.True(template.CanRedo());
        Assert.False(template.CanUndo());

        template.Redo();
        Assert.Equal(new[] { 5, 0 }, Lefts(template.Items));
        Assert.True(template.CanUndo());
        Assert.False(template.CanRedo());

        // A new state drops what could be redone; a reset drops both.
        template.Undo();
        template.SaveState();
        Assert.False(template.CanRedo());
        // After the reset Undo has nothing to restore, so the items stay as they are.
        template.ResetUndoRedo();
        Assert.False(template.CanUndo());
        template.Undo();
        Assert.Equal(new[] { 1 }, Lefts(template.Items));
    }

    [Fact]
    public void Align_UsesTheOutermostOrTheLargestItem()
    {
        // Three items as left, top, width, height: (0, 0, 10, 4), (20, 10, 30, 8) and (5, 30, 20,
        // 2).
        List<TemplateItem> Layout() => Items(0, 0, 10, 4, 20, 10, 30, 8, 5, 30, 20, 2);
        var items = Layout();
        Assert.Equal(0, Template.AlignObjectsLeft(items));
        Assert.Equal(new[] { 0, 0, 0 }, Lefts(items));

        items = Layout();
        // The rightmost edge is max(0+10, 20+30, 5+20) = 50, and each Left becomes 50 - Width: 40,
        // 20, 30.
        Assert.Equal(50, Template.AlignObjectsRight(items));
        Assert.Equal(new[] { 40, 20, 30 }, Lefts(items));

        items = Layout();
        // The widest item (30 at Left 20) gives the centre 20 + 15 = 35; each Left becomes 35 -
        // Width/2: 30, 20, 25.
        Assert.Equal(35, Template.AlignObjectsCenter(items));
        Assert.Equal(new[] { 30, 20, 25 }, Lefts(items));

        items = Items(0, 5, 10, 4, 20, 10, 30, 8, 5, 30, 20, 2);
        Assert.Equal(5, Template.AlignObjectsTop(items));
        Assert.Equal(new[] { 5, 5, 5 }, Tops(items));

        items = Layout();
        // The lowest edge is max(0+4, 10+8, 30+2) = 32; each Top becomes 32 - Height: 28, 24, 30.
        Assert.Equal(32, Template.AlignObjectsBottom(items));
        Assert.Equal(new[] { 28, 24, 30 }, Tops(items));

        items = Layout();
        // The tallest item (8 at Top 10) gives the middle 14; each Top becomes 14 - Height/2: 12,
        // 10, 13.
        Assert.Equal(14, Template.AlignObjectsMiddle(items));
        Assert.Equal(new[] { 12, 10, 13 }, Tops(items));

        // Both calls take the largest value in the list (width 30, height 8) and apply it to every
        // item; an empty list gives 0.
        Assert.Equal(30, Template.MakeItemsSameWidth(items));
        Assert.Equal(8, Template.MakeItemsSameHeight(items));
        Assert.All(items, i => Assert.Equal(30 * 8, i.Width * i.Height));
        Assert.Equal(0, Template.MakeItemsSameWidth(new List<TemplateItem>()));
    }

    [Fact]
    public void ZOrderAndCentring()
    {
        var items = Items(0, 0, 10, 4, 1, 0, 30, 8, 2, 0, 20, 2);
        var first = items[0];
        var last = items[2];
        // Front is the end of the list and back is index 0; the list ends as [last, middle,
        // first], with widths 20, 30, 10 and heights 2, 8, 4.
        Template.BringItemToFront(new List<TemplateItem> { first }, items);
        Assert.Same(first, items[2]);
        Template.SendItemToBack(new List<TemplateItem> { last }, items);
        Assert.Same(last, items[0]);

        // Each item is centred alone: Left = (100 - Width) / 2 gives 40, 35, 45, and Top = (40 -
        // Height) / 2 gives 19, 16, 18.
        Template.CenterHorizontal(items, 100);
        Template.CenterVertical(items, 40);
        Assert.Equal(new[] { 40, 35, 45 }, Lefts(items));
        Assert.Equal(new[] { 19, 16, 18 }, Tops(items));
    }

    [Fact]
    public void Spacing_EqualIncreaseDecreaseRemove()
    {
        // Same layout on both axes, listed out of order: spacing follows position, not list order.
        List<TemplateItem> Layout() => Items(30, 30, 4, 4, 0, 0, 4, 4, 10, 10, 4, 4);

        // In position order the items sit at 0, 10 and 30; Equal keeps the outer two and moves the
        // middle one to 15, leaving an 11-pixel gap on each side (4 to 15 and 19 to 30).
        var items = Layout();
        Template.HorizontalSpacingEqual(items);
        Template.VerticalSpacingEqual(items);
        Assert.Equal(new[] { 30, 0, 15 }, Lefts(items));
        Assert.Equal(new[] { 30, 0, 15 }, Tops(items));

        items = Layout();
        // Each item moves by one pixel per place after the first in position order: 10 becomes 11
        // and 30 becomes 32, and Decrease does the reverse, giving 9 and 28.
        Template.HorizontalSpacingIncrease(items);
        Template.VerticalSpacingIncrease(items);
        Assert.Equal(new[] { 32, 0, 11 }, Lefts(items));
        Assert.Equal(new[] { 32, 0, 11 }, Tops(items));

        items = Layout();
        Template.HorizontalSpacingDecrease(items);
        Template.VerticalSpacingDecrease(items);
        Assert.Equal(new[] { 28, 0, 9 }, Lefts(items));
        Assert.Equal(new[] { 28, 0, 9 }, Tops(items));

        // Items already at the first one's position do not move closer.
        items = Items(0, 0, 4, 4, 0, 0, 4, 4);
        Template.HorizontalSpacingDecrease(items);
        Template.VerticalSpacingDecrease(items);
        Assert.Equal(new[] { 0, 0 }, Lefts(items));
        Assert.Equal(new[] { 0, 0 }, Tops(items));

        items = Layout();
        // Remove packs the items against the first one, each starting at the previous item's right
        // edge: 0, 4, 8.
        Template.HorizontalSpacingRemove(items);
        Template.VerticalSpacingRemove(items);
        Assert.Equal(new[] { 8, 0, 4 }, Lefts(items));
        Assert.Equal(new[] { 8, 0, 4 }, Tops(items));
    }
}
