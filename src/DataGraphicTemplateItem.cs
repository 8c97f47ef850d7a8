using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates
{
	/// <summary>
	/// Image item whose bitmap comes from the data router. The image is scaled to fit the item box
	/// with its aspect ratio kept, then centred.
	/// </summary>
	[Serializable]
	public class DataGraphicTemplateItem : GraphicTemplateItem
	{
        /// <summary>
        /// Draw offset of the cached scaled image. It is only recomputed together with
        /// transGraphic, as is the item box that both were made for.
        /// </summary>
        private int newLeft;
        private int newTop;
        [NonSerialized]
        private Rectangle scaledBox;

        [OptionalField(VersionAdded = 7)]
        private int? _repeatOffset;

		/// <summary>
		/// Gets or sets the 'SourceClass' property.
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        public string SourceClass { get; set; }

		/// <summary>
		/// Gets or sets the 'Code' property.
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        public string Code { get; set; }

		/// <summary>
		/// Gets or sets the 'Index' property.
		/// </summary>
        [System.ComponentModel.DisplayName("Module")]
        [System.ComponentModel.MergableProperty(false)]
        public int? Index { get; set; }

		/// <summary>
		/// Gets or sets the 'Source' property.
		/// </summary>
        [System.ComponentModel.DisplayName("Timer Number")]
        public int? Source { get; set; }

		/// <summary>
		/// Gets or sets the 'Options' property.
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        public string Options { get; set; }

		/// <summary>
		/// Gets or sets the 'Height' property.
		/// </summary>
        [System.ComponentModel.ReadOnly(true)]
        public override int Height { get; set; }

		/// <summary>
		/// Gets or sets the 'DisplayCustomDefault' property.
		/// </summary>
		public bool DisplayCustomDefault { get; set; }

        #region RepeatItem Members

        public int? RepeatOffset 
        { 
            get { return _repeatOffset; } 
            set { _repeatOffset = value; } 
        }

        #endregion

		public override void Draw(System.Drawing.Graphics g, IDataRouter dataRouter)
		{
			Bitmap image;

			if(EditMode)
			{
				// In design mode the timer number is passed as null.
				image = dataRouter.GetDataItemBitmapFromClass(SourceClass, Code, null, Index, RepeatOffset, Options);
			}
			else
			{
				image = dataRouter.GetDataItemBitmapFromClass(SourceClass, Code, Source, Index, RepeatOffset, Options);
			}

            if (image == null)
            {
                Matrix transform = g.Transform;
                // Only the X scale element is used, truncated to int, so 2.5 becomes 2.
                // ResetTransform then drops any translation. Coordinates are scaled by hand so the
                // 8 pt label is not magnified.
                int scaleFactor = (int)transform.Elements[0];
                g.ResetTransform();

                // The clip keeps the label inside the item's box in device pixels.
                using (Region clip = new Region(new Rectangle(this.Left * scaleFactor, this.Top * scaleFactor, this.Width * scaleFactor, this.Height * scaleFactor)))
                    g.Clip = clip;

                PointF p = new PointF((this.Left + 2) * scaleFactor, this.Top * scaleFactor);
                if (EditMode)
                {
                    string errorData = dataRouter.GetDataItemDefaultFromClass(SourceClass, Code, Source, Index, RepeatOffset, Options);
                    using (Font labelFont = new Font("Arial", 8.0F))
                        g.DrawString(errorData, labelFont, Brushes.White, p);
                }

                g.ResetClip();

                // Puts the caller's transform back so later items draw at the template scale.
                g.Transform = transform;
            }
            else
            {
                // The scaled copy is rebuilt only when no copy exists, the router returns a
                // different Bitmap instance (compared by reference) or the item box has changed.
                Rectangle box = new Rectangle(Left, Top, Width, Height);
                if ((transGraphic == null) || (graphic != image) || (scaledBox != box))
                {
                    graphic = image;
                    scaledBox = box;

                    Size oldSize = graphic.Size;
                    Size newSize = new Size(Width, Height);

                    int newWidth;
                    int newHeight;

                    // A source wider than the box fits the box width and is centred vertically.
                    // Example: 200x100 into 100x100 gives 100x50 with the top offset by 25.
                    if ((((float)oldSize.Width) / oldSize.Height) > (((float)newSize.Width) / newSize.Height))
                    {
                        newWidth = newSize.Width;
                        newHeight = (int)(oldSize.Height * (((float)newSize.Width) / oldSize.Width));

                        newLeft = Left;
                        newTop = Top + ((newSize.Height - newHeight) / 2);
                    }
                    else
                    {
                        newHeight = newSize.Height;
                        newWidth = (int)(oldSize.Width * (((float)newSize.Height) / oldSize.Height));

                        newTop = Top;
                        newLeft = Left + ((newSize.Width - newWidth) / 2);
                    }

                    transGraphic?.Dispose();
                    transGraphic = new Bitmap(graphic, newWidth, newHeight);
                }

                // The image is already sized, so this call does not rescale it beyond the Graphics
                // transform.
                g.DrawImageUnscaled(transGraphic, new Point(newLeft, newTop));
            }
        }

        #region IRenderable Members

        public string ToString(IDataRouter dataRouter)
        {
            string description = dataRouter.GetItemDescriptionFromClass(SourceClass, Code);

            return "Data Graphic: " + description;
		}

		#endregion

        /// <summary>
        /// Only the scaled copy is released here. This override does not dispose the router's
        /// bitmap held in graphic.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (!isDisposed)
            {
                if (isDisposing)
                {
                    if (transGraphic != null)
                    {
                        transGraphic.Dispose();
                    }

                    isDisposed = true;
                }

                base.Dispose(isDisposing);
            }
        }
	}
}
