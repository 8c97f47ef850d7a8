/*
 * Draws a row of filled or outlined circles whose state comes from one router value, with the
 * layout picked by what Code contains. A Code containing "FoulDots" reads a number and draws up to
 * three dots. A Code containing "PenaltyShot" reads a five-character string and draws five
 * circles. Any other Code draws nothing. Setting Height resizes Width so the dots, each Height
 * pixels wide with 1-pixel gaps, fit exactly. Draw saves the caller's smoothing mode and restores
 * it at the end.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;

using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates
{
	[Serializable]
	public class DataShapeTemplateItem : ShapeTemplateItem
	{
        private int _height;
        [OptionalField(VersionAdded = 7)]
        private int? _repeatOffset;

		public override void Draw(System.Drawing.Graphics g, IDataRouter dataRouter)
		{
			String data;

			SmoothingMode sm = g.SmoothingMode;
			// Antialiasing is used only for dots taller than 24 pixels, and the earlier mode is
			// put back at the end of Draw.
			g.SmoothingMode = (Height > 24) ? SmoothingMode.AntiAlias : SmoothingMode.None;

            // Matching is by substring and "FoulDots" is tested first, so a Code containing both
            // markers draws as fouls.
            if (Code.Contains("FoulDots"))
            {
                if (EditMode)
                {
                    // Edit mode shows a fixed sample of 3 so the designer sees all three dots.
                    data = "3";
                }
                else
                {
                    data = dataRouter.GetDataItemFromClass(SourceClass, Code, Source, Index, RepeatOffset, Options);
                }

                int numPlayerFouls;
                // Data that does not parse as an integer draws nothing, and zero or negative
                // counts draw no dots.
                if (Int32.TryParse(data, out numPlayerFouls))
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (i < numPlayerFouls)
                        {
                            int calcLeft;
                            // A Code containing "Guest" fills from the right edge leftward,
                            // mirroring the home side. With Left=10, Height=8 and Width=26, guest
                            // dots land at x=28, 19 and 10, and home dots at 10, 19 and 28.
                            if (Code.Contains("Guest"))
                            {
                                calcLeft = Left + this.Width - this.Height - (i * (this.Height + 1));
                            }
                            else
                            {
                                calcLeft = Left + (i * (this.Height + 1));
                            }

                            // The first two dots use FontColor, and the third uses
                            // BackgroundColor.
                            using (SolidBrush dotBrush = new SolidBrush((i < 2) ? FontColor : BackgroundColor))
                                g.FillEllipse(dotBrush, calcLeft, Top, Height, Height);

                            if (Thickness > 0.0F)
                            {
                                // The outline is inset by half the pen width so the stroke stays
                                // inside the Height-by-Height box.
                                using (Pen outlinePen = new Pen(OutlineColor, Thickness))
                                    g.DrawEllipse(outlinePen,
                                        calcLeft + (Thickness / 2.0F), Top + (Thickness / 2.0F),
                                        Height - Thickness, Height - Thickness);
                            }
                        }
                    }
                }
            }
            else if (Code.Contains("PenaltyShot"))
            {
                // Each character gives one circle's state: '1' is filled with FontColor, '2' is
                // filled with BackgroundColor, and anything else draws only an outline, and only
                // when Thickness is above zero.
                const char IN_USE = '1';
                const char USED = '2';

                if (EditMode)
                {
                    // The edit-mode sample "12100" shows in use, used, in use, and then two empty
                    // circles.
                    data = "12100";
                }
                else
                {
                    data = dataRouter.GetDataItemFromClass(SourceClass, Code, Source, Index, RepeatOffset, Options);
                }

                // Strings shorter than five characters draw nothing, and characters past the fifth
                // are ignored.
                if (data.Length >= 5)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        int calcLeft;
                        calcLeft = Left + (i * (this.Height + 1));

                        if (data[i] == IN_USE)
                        {
                            using (SolidBrush shotBrush = new SolidBrush(FontColor))
                                g.FillEllipse(shotBrush, calcLeft, Top, Height, Height);
                        }
                        else if (data[i] == USED)
                        {
                            using (SolidBrush shotBrush = new SolidBrush(BackgroundColor))
                                g.FillEllipse(shotBrush, calcLeft, Top, Height, Height);
                        }
                        else if (Thickness > 0.0F)
                        {
                            using (Pen outlinePen = new Pen(OutlineColor, Thickness))
                                g.DrawEllipse(outlinePen,
                                    calcLeft + (Thickness / 2.0F), Top + (Thickness / 2.0F),
                                    Height - Thickness, Height - Thickness);
                        }
                    }
                }
            }

            g.SmoothingMode = sm;
        }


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
		/// Gets or sets the 'FontColor' property.
		/// </summary>
        public Color FontColor { get; set; }

        public override int Height 
        { 
            get { return _height; } 
            set 
            {
                // Width is recomputed only when the height actually changes, and only for the two
                // known codes. Other codes keep their width.
                if (Height != value)
                {
                    _height = value;

                    if (Code.Contains("FoulDots"))
                    {
                        // Three dots plus two 1-pixel gaps: a Height of 8 gives a Width of 26.
                        this.Width = this.Height * 3 + 2;
                    }
                    else if (Code.Contains("PenaltyShot"))
                    {
                        // Five circles plus four gaps: a Height of 8 gives a Width of 44.
                        this.Width = this.Height * 5 + 4;
                    }
                }
            }
        }

        #region RepeatItem Members

        public int? RepeatOffset 
        { 
            get { return _repeatOffset; } 
            set { _repeatOffset = value; } 
        }

        #endregion

        #region IRenderable Members

        public string ToString(IDataRouter dataRouter)
        {
            string text;
            if(RepeatOffset.HasValue)
            {
                // The repeat offset is shown one-based, so an offset of 0 appears as "[1]".
                text  = string.Format("{0} [{1}]", 
                    dataRouter.GetItemDescriptionFromClass(SourceClass, Code),
                    RepeatOffset.HasValue ? RepeatOffset+1 : (int?)null );
            }
            else
            {
                text = dataRouter.GetItemDescriptionFromClass(SourceClass, Code);
            }

            return "Data Item: " + text;
        }

		#endregion
	}
}
