namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// SetGraphicsMode values. GM_ADVANCED allows world transforms.
    /// </summary>
    public enum GraphicsMode
    {
        GM_COMPATIBLE = 1,
        GM_ADVANCED = 2
    }
}
