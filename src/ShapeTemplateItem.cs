using System;
using System.Drawing;

namespace Welvanix.DisplayLink.Graphics.Templates
{
    /// <summary>
    /// Base of the shape items. Plain shapes get no bounding box in the edit view.
    /// </summary>
    [Serializable]
    public abstract class ShapeTemplateItem : TemplateItem
    {
        [System.ComponentModel.Category("Color")]
        public Color BackgroundColor { get; set; }

        [System.ComponentModel.Category("Color")]
        public Color OutlineColor { get; set; }

        public float Thickness { get; set; }
    }
}
