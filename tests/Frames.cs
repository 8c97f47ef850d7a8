using System.Drawing;
using Welvanix.DisplayLink.Graphics.Templates;

/// <summary>
/// Renders items through a Template as the designer and the overlay do, and reads the frame.
/// </summary>
public static class Frames
{
    /// <summary>Text is anti-aliased against the black background: yellow ink is judged by its dominant channel.</summary>
    public static bool Lit(Color c) => c.R > c.B;

    public static int Pixel(Bitmap frame, int x, int y)
    {
        return frame.GetPixel(x, y).ToArgb();
    }

    public static Rectangle Ink(Bitmap frame, Color color)
    {
        return Ink(frame, c => c.ToArgb() == color.ToArgb());
    }

    /// <summary>The bounding box of the pixels that match; empty when there are none.</summary>
    public static Rectangle Ink(Bitmap frame, System.Func<Color, bool> match)
    {
        int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
        for (int x = 0; x < frame.Width; x++)
            for (int y = 0; y < frame.Height; y++)
                if (match(frame.GetPixel(x, y)))
                {
                    left = System.Math.Min(left, x);
                    top = System.Math.Min(top, y);
                    right = System.Math.Max(right, x);
                    bottom = System.Math.Max(bottom, y);
                }
        return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
    }

    public static int Count(Bitmap frame, Color color)
    {
        int count = 0;
        for (int x = 0; x < frame.Width; x++)
            for (int y = 0; y < frame.Height; y++)
                if (Pixel(frame, x, y) == color.ToArgb())
                    count++;
        return count;
    }

    /// <summary>The edit view of one item on black, without boxes.</summary>
    public static Bitmap RenderEdit(TemplateItem item, TestRouter router = null, int width = 120, int height = 40)
    {
        var template = new Template(width, height) { Background = Color.Black, DataRouter = router ?? new TestRouter() };
        template.Items.Add(item);
        template.Render(null, false, false);
        return template.Frame;
    }

    public static Bitmap RenderOverlay(Template template, bool onOverlay = false)
    {
        using (var g = System.Drawing.Graphics.FromImage(template.Frame))
        {
            template.Render(g, onOverlay);
        }
        return template.Frame;
    }
}
