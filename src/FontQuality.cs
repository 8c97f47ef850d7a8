/*
 * Mirrors CreateFont's quality constants with their Win32 values, so a member casts straight to
 * the native argument.
 */
namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// fdwQuality values of CreateFont.
    /// </summary>
    public enum FontQuality : uint
    {
        DEFAULT_QUALITY = 0,
        DRAFT_QUALITY = 1,
        PROOF_QUALITY = 2,
        NONANTIALIASED_QUALITY = 3,
        ANTIALIASED_QUALITY = 4,
        CLEARTYPE_QUALITY = 5
    }
}
