namespace Jaltalia.Windows.Forms.Controls
{
	using System.ComponentModel;
	using DevExpress.Utils;
	using DevExpress.XtraEditors;
	using System.Drawing;

	/// <summary>
	/// Class for scalable touch buttons.
	/// </summary>
	[ToolboxItem(true)]
	public sealed class TouchButton : SimpleButton
	{
		public TouchButton()
		{
			// Default size of 52 by 52 with the image above and the text at the bottom on one
			// line.
			Width = 52;
			Height = 52;
			ImageOptions.ImageToTextAlignment = ImageAlignToText.TopCenter;
			ImageOptions.ImageToTextIndent = 5;
			ImageOptions.Location = ImageLocation.TopCenter;
			Appearance.TextOptions.VAlignment = VertAlignment.Bottom;
			Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
		}

		/// <summary>
		/// The image to be displayed in the button.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Image für Touch-Schaltflächen")]
		public Image TouchImage
		{
			get => ImageOptions.Image;
			set => ImageOptions.Image = value;
		}
	}
}
