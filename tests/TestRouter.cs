/*
 * Implements IDataRouter over public tables each test fills. Values, defaults and bitmaps are
 * looked up by code alone, ignoring source class, source, index, repeat offset and options, and an
 * absent code gives null. Codes in RtfCodes report the Rtf format and all others report none.
 * DemoMode is a settable flag that switches the watermark on the overlay.
 */
using System.Collections.Generic;
using System.Drawing;
using Welvanix.DisplayLink.Interfaces.DataInput;
using Welvanix.DisplayLink.Interfaces.DataRouter;

/// <summary>
/// The caller's part: a router over in-memory tables, keyed by code.
/// </summary>
public class TestRouter : IDataRouter
{
    public bool DemoMode { get; set; }
    public Dictionary<string, string> Values = new Dictionary<string, string>();
    public Dictionary<string, string> Defaults = new Dictionary<string, string>();
    public Dictionary<string, Bitmap> Bitmaps = new Dictionary<string, Bitmap>();
    public HashSet<string> RtfCodes = new HashSet<string>();

    public string GetDataItemFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options)
    {
        // A missing code yields null, letting a test check the behaviour with no value.
        return Values.TryGetValue(code, out string value) ? value : null;
    }

    public string GetDataItemDefaultFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options)
    {
        return Defaults.TryGetValue(code, out string value) ? value : null;
    }

    public Bitmap GetDataItemBitmapFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options)
    {
        return Bitmaps.TryGetValue(code, out Bitmap value) ? value : null;
    }

    public TemplateDataFormat? GetDataItemFormatFromClass(string sourceClass, string code)
    {
        // The cast gives both branches of the conditional the same nullable type.
        return RtfCodes.Contains(code) ? TemplateDataFormat.Rtf : (TemplateDataFormat?)null;
    }

    public string GetItemDescriptionFromClass(string sourceClass, string code)
    {
        // A readable description from the class and code joined by a space.
        return sourceClass + " " + code;
    }
}
