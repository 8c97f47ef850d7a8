/*
 * Sends templates through SaveToFile and LoadFromFile. It checks that every item property set
 * before saving comes back, and that a requested size replaces the saved one while no size keeps
 * it. Loading also starts the undo history empty. Items of the aquatic sports source class with no
 * repeat offset come back with 0. A missing file gives null, and unreadable or foreign content
 * throws SerializationException.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Welvanix.DisplayLink.Graphics.Templates;
using Xunit;

public class SaveLoadTests
{
    [Fact]
    public void SaveThenLoad_RoundTripsItemsAndSettings()
    {
        string file = Path.GetTempFileName();
        var template = new Template(30, 20) { Description = "scoreboard", Background = Color.Navy };
        template.Items.Add(new TextTemplateItem
        {
            FontName = "Arial", FontSize = 12, FontBold = true, FontColor = Color.Red, OutlineColor = Color.Blue,
            Alignment = ContentAlignment.TopRight, TextToDraw = "Hi", Left = 3, Top = 4, Width = 20, Height = 10, Locked = true
        });
        template.Items.Add(new DataTextTemplateItem { SourceClass = "Clock", Code = "TIME", Index = 2, Source = 1, RepeatOffset = 3, Options = "o", DisplayCustomDefault = true, Height = 9 });
        template.Items.Add(new DataShapeTemplateItem { Code = "PenaltyShot", Height = 6, Thickness = 1.5f, OutlineColor = Color.Green });
        // A state is pushed before saving, so the CanUndo check below shows that saving clears the
        // undo history.
        template.SaveState();
        template.SaveToFile(file);
        Assert.False(template.CanUndo());

        // The 40 x 30 passed here overrides the saved 30 x 20: both the frame and Width follow it.
        var loaded = Template.LoadFromFile(file, 40, 30);

        Assert.Equal("scoreboard", loaded.Description);
        Assert.Equal(Color.Navy, loaded.Background);
        Assert.Equal(new Size(40, 30), loaded.Frame.Size);
        Assert.Equal(40, loaded.Width);
        var text = (TextTemplateItem)loaded.Items[0];
        Assert.Equal(new object[] { "Arial", 12, true, Color.Red, Color.Blue, ContentAlignment.TopRight, "Hi", 3, 4, 20, 10, true },
            new object[] { text.FontName, text.FontSize, text.FontBold, text.FontColor, text.OutlineColor, text.Alignment, text.TextToDraw, text.Left, text.Top, text.Width, text.Height, text.Locked });
        var data = (DataTextTemplateItem)loaded.Items[1];
        Assert.Equal(new object[] { "Clock", "TIME", 2, 1, 3, "o", true, 9 },
            new object[] { data.SourceClass, data.Code, data.Index, data.Source, data.RepeatOffset, data.Options, data.DisplayCustomDefault, data.Height });
        var shape = (DataShapeTemplateItem)loaded.Items[2];
        // This shape's Width was never set before saving, yet the loaded item reports 34.
        Assert.Equal(new object[] { "PenaltyShot", 6, 34, 1.5f, Color.Green },
            new object[] { shape.Code, shape.Height, shape.Width, shape.Thickness, shape.OutlineColor });

        // The undo history starts empty after a load.
        Assert.False(loaded.CanUndo());
        // After a load the history works again: one SaveState is enough to allow an undo.
        loaded.SaveState();
        Assert.True(loaded.CanUndo());

        // Without a size, the saved size is kept.
        Assert.Equal(new Size(30, 20), Template.LoadFromFile(file).Frame.Size);
        File.Delete(file);
    }

    [Fact]
    public void Load_GivesLegacyAquaticSportsItemsRepeatOffsetZero()
    {
        string file = Path.GetTempFileName();
        // Only items of this source class are adjusted: a missing RepeatOffset becomes 0 for both
        // text and graphic items, a set value (4) is kept, and a "Clock" item keeps null.
        const string aquatic = "WELVANIX Aquatic Sports";
        var template = new Template(10, 10);
        template.Items.Add(new DataTextTemplateItem { SourceClass = aquatic });
        template.Items.Add(new DataGraphicTemplateItem { SourceClass = aquatic });
        template.Items.Add(new DataTextTemplateItem { SourceClass = aquatic, RepeatOffset = 4 });
        template.Items.Add(new DataTextTemplateItem { SourceClass = "Clock" });
        template.SaveToFile(file);

        var loaded = Template.LoadFromFile(file, 10, 10).Items;
        File.Delete(file);

        Assert.Equal(new int?[] { 0, 0, 4, null }, new[]
        {
            ((DataTextTemplateItem)loaded[0]).RepeatOffset, ((DataGraphicTemplateItem)loaded[1]).RepeatOffset,
            ((DataTextTemplateItem)loaded[2]).RepeatOffset, ((DataTextTemplateItem)loaded[3]).RepeatOffset
        });
    }

    [Fact]
    public void Load_MissingFileGivesNull_CorruptFileThrows()
    {
        // A name in the temp folder that the test expects not to exist.
        string missing = Path.Combine(Path.GetTempPath(), "no-such-template.bin");
        // Both overloads report a missing file as null instead of throwing.
        Assert.Null(Template.LoadFromFile(missing, 10, 10));
        Assert.Null(Template.LoadFromFile(missing));

        string corrupt = Path.GetTempFileName();
        // Bytes that do not form a serialized template: both overloads throw rather than return
        // null.
        File.WriteAllBytes(corrupt, Enumerable.Range(0, 64).Select(i => (byte)(i * 7)).ToArray());
        Assert.Throws<SerializationException>(() => Template.LoadFromFile(corrupt, 10, 10));
        Assert.Throws<SerializationException>(() => Template.LoadFromFile(corrupt));

        // A file that holds something other than a template is refused before it is read.
        using (var stream = File.Create(corrupt))
            new BinaryFormatter().Serialize(stream, new System.Version(1, 2));
        // A valid serialized object of the wrong type ends in the same exception as corrupt bytes.
        Assert.Throws<SerializationException>(() => Template.LoadFromFile(corrupt, 10, 10));
        Assert.Throws<SerializationException>(() => Template.LoadFromFile(corrupt));
        File.Delete(corrupt);
    }
}
