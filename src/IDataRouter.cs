using System.Drawing;

using Welvanix.DisplayLink.Interfaces.DataInput;

namespace Welvanix.DisplayLink.Interfaces.DataRouter
{
    /// <summary>
    /// Source of the live values, defaults, bitmaps, formats and descriptions that template items
    /// draw. The caller hands it in (Template.DataRouter, TemplateItem.Draw); this library
    /// implements none.
    /// </summary>
    public interface IDataRouter
    {
        bool DemoMode { get; }

        string GetDataItemFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options);

        string GetDataItemDefaultFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options);

        Bitmap GetDataItemBitmapFromClass(string sourceClass, string code, int? source, int? index, int? repeatOffset, string options);

        TemplateDataFormat? GetDataItemFormatFromClass(string sourceClass, string code);

        string GetItemDescriptionFromClass(string sourceClass, string code);
    }
}
