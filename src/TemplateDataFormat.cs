namespace Welvanix.DisplayLink.Interfaces.DataInput
{
    /// <summary>
    /// Format of a data item's text. Plain text has no format (null).
    /// </summary>
    public enum TemplateDataFormat
    {
        Rtf
    }
}
