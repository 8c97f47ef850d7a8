/*
 * Shows a text value that a data router supplies, looked up by SourceClass and Code together with
 * Source, Index and Options. On each Draw it asks the router for the item's default value in edit
 * mode and for the live value otherwise. It stores the result as the text and fetches the item's
 * format from the router, then leaves the actual drawing to the base text item. ToString builds a
 * label from the router's description of the item.
 */
using System.Drawing;

using Welvanix.DisplayLink.Interfaces.DataRouter;

namespace Welvanix.DisplayLink.Graphics.Templates
{
	[System.Serializable]
	public class CharacterTemplateItem : TextTemplateItem
	{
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

        public override int Width
        {
            get => base.Width;
            set => base.Width = value;
        }

        public override int Height
        {
            get => base.Height;
            set => base.Height = value;
        }

        public override string TextToDraw
        {
            get => base.TextToDraw;
            set 
            {
                // Writes the backing field directly instead of going through the base setter, and
                // only when the new text differs.
                if (value != _textToDraw)
                {
                    this._textToDraw = value;
                }
            }
        }

        public override void Draw(System.Drawing.Graphics g, IDataRouter dataRouter)
        {
            string data;

            if (EditMode)
            {
                // Both branches pass null as the repeat offset, so this item always reads the
                // value without any repeat position.
                data = dataRouter.GetDataItemDefaultFromClass(SourceClass, Code, Source, Index, null, Options);
            }
            else
            {
                data = dataRouter.GetDataItemFromClass(SourceClass, Code, Source, Index, null, Options);
            }

            // Text and format are assigned before base.Draw so that the base draw uses this
            // frame's router value.
            this.TextToDraw = data;

            this.DataFormat = dataRouter.GetDataItemFormatFromClass(SourceClass, Code);

            base.Draw(g, dataRouter);
        }

        #region IRenderable Members

        /// <summary>
        /// The label is the router's description with the prefix "Character Item: ", with no repeat
        /// index.
        /// </summary>
        public string ToString(IDataRouter dataRouter)
        {
            string description = dataRouter.GetItemDescriptionFromClass(SourceClass, Code);

            return "Character Item: " + description;
        }

		#endregion
	}
}
