using System.Drawing;
using System.Runtime.Serialization;

using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates
{
	/// <summary>
	/// Text item fed by the data router. Certain codes also drive scrolling, strikeout and dimming
	/// from companion items.
	/// </summary>
	[System.Serializable]
	public class DataTextTemplateItem : TextTemplateItem
	{
        /// <summary>
        /// OptionalField lets templates saved without this field still deserialize as null.
        /// </summary>
        [OptionalField(VersionAdded = 6)]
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
        [System.ComponentModel.MergableProperty(true)]
        public int? Index { get; set; }

		/// <summary>
		/// Gets or sets the 'Source' property.
		/// </summary>
        [System.ComponentModel.DisplayName("Timer Number")]
        public int? Source { get; set; }

        public int? RepeatOffset
        {
            get { return _repeatOffset; }
            set { _repeatOffset = value; }
        }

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

		public override void Draw(System.Drawing.Graphics g, IDataRouter dataRouter)
		{
			string data;
			
			// A custom default wins over both design mode and live data, and keeps whatever
			// TextToDraw already holds.
			if (DisplayCustomDefault)
			{
				data = TextToDraw;
			}
			else if (EditMode) // The designer typically doesn't want the source controller to drive the items on the template
			{
				data = dataRouter.GetDataItemDefaultFromClass(SourceClass, Code, Source, Index, RepeatOffset, Options);
			}
			else
			{
				data = dataRouter.GetDataItemFromClass(SourceClass, Code, Source, Index, RepeatOffset, Options);
				
				if(Code == "CORE_QM")
				{
					// Scrolling turns on only when the companion item equals bool.TrueString
					// exactly. Any other value turns it off.
					Scroll = dataRouter.GetDataItemFromClass(SourceClass, "CORE_QM_SCROLL", Source, Index, RepeatOffset, Options) == bool.TrueString;
				}
				else if(Code == "SCBD_DV_JA")
				{
					// "out" strikes the text, "fade" dims it, and "both" does both. Any other
					// value clears both. Outside live mode these flags keep their last values.
					string cast = dataRouter.GetDataItemFromClass(SourceClass, "SCBD_DV_CAST", Source, Index, RepeatOffset, Options);
					
					if(cast == "out" || cast == "both")
					{
						FontStrikeout = true;
					}
					else
					{
						FontStrikeout = false;
					}
					
					if(cast == "fade" || cast == "both")
					{
						FontDim = true;
					}
					else
					{
						FontDim = false;
					}
				}
			}

			// Replace
			if(FontName.Contains("DisplayLink"))
			{
				// Fonts whose name contains "DisplayLink" get the half glyph replaced by ".5".
				// Null data passes through unchanged.
				data = data?.Replace("½", ".5");
			}

			TextToDraw = data;

			this.DataFormat = dataRouter.GetDataItemFormatFromClass(SourceClass, Code);

			base.Draw(g, dataRouter);
		}

        #region IRenderable Members

        public string ToString(IDataRouter dataRouter)
        {
            string text;
            if (RepeatOffset.HasValue)
            {
                text = string.Format("{0} [{1}]",
                    dataRouter.GetItemDescriptionFromClass(SourceClass, Code),
                    RepeatOffset.HasValue ? RepeatOffset + 1 : (int?)null);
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
