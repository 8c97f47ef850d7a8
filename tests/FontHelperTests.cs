/*
 * Checks font helpers: bitmap font names are ordered by the glyph width in the name, GetScaleXForm
 * builds a uniform scaling transform, and ENUMLOGFONTEX prints only its full name and reads its
 * name and style from raw memory laid out as font enumeration passes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Welvanix.DisplayLink.Graphics.Templates;
using Xunit;

public class FontHelperTests
{
    [Fact]
    public void FontComparer_SortsByGlyphWidth()
    {
        var fonts = new List<string> { "DisplayLink 10x14", "DisplayLink 5x7", "DisplayLink 7x9", "DisplayLink 5x12" };
        fonts.Sort(new GDINativeMethods.FontComparer());
        // Reads the width back from each sorted name: "DisplayLink " is 12 characters, so for
        // "DisplayLink 10x14" IndexOf('x') is 14 and Substring(12, 2) gives "10"; the order of the
        // two width-5 names is not checked.
        Assert.Equal(new[] { 5, 5, 7, 10 }, fonts.ConvertAll(f => int.Parse(f.Substring(12, f.IndexOf('x') - 12))));

        // A name without a width cannot be ordered.
        Assert.Throws<FormatException>(() => new GDINativeMethods.FontComparer().Compare("DisplayLink", "DisplayLink 5x7"));
    }

    [Fact]
    public void ScaleXFormAndFontNames()
    {
        // A uniform scale: both diagonal terms carry the factor, with no shear (eM12, eM21) and no
        // offset (eDx, eDy).
        var xform = GDINativeMethods.GetScaleXForm(2.5f);
        Assert.Equal(new[] { 2.5f, 0, 0, 2.5f, 0, 0 }, new[] { xform.eM11, xform.eM12, xform.eM21, xform.eM22, xform.eDx, xform.eDy });

        var font = new ENUMLOGFONTEX { elfFullName = "DisplayLink 5x7", elfStyle = "Regular" };
        Assert.Equal("ENUMLOGFONTEX   elfFullName: DisplayLink 5x7\n", font.ToString());

        // The record as the font enumeration hands it in: a LOGFONT (60 bytes), a 64-byte full name,
        // then the 32-byte style and script.
        const string fullName = "DisplayLink 5x7 Regular Condensed Narrow";
        byte[] native = new byte[60 + 64 + 32 + 32];
        Encoding.ASCII.GetBytes(fullName).CopyTo(native, 60);
        // The style starts at 60 + 64 = 124, right after the full-name field; the remaining zero
        // bytes end each string.
        Encoding.ASCII.GetBytes("Bold").CopyTo(native, 124);
        // The array is pinned so the collector cannot move it while PtrToStructure reads from its
        // address, and is released once the managed copy exists.
        var pinned = GCHandle.Alloc(native, GCHandleType.Pinned);
        var record = (ENUMLOGFONTEX)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(ENUMLOGFONTEX));
        pinned.Free();
        Assert.Equal((fullName, "Bold"), (record.elfFullName, record.elfStyle));
    }
}
