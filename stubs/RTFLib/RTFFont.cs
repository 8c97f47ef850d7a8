// Stand-in: part of the small replacement for the RTF library (no registry serves it).
namespace RTF
{
    /// <summary>
    /// Font faces by name without spaces. Arial comes first, so it is the default.
    /// </summary>
    public enum RTFFont
    {
        Arial,
        CourierNew,
        TimesNewRoman,
        Verdana,
        Tahoma
    }
}
