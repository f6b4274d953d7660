using System.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.BarCode.Native;
using DevExpress.XtraReports.UI;

namespace Jaltalia.Windows.Forms.Printing.Internal
{
	/// <summary>
	/// The brick of a <see cref="Jaltalia.Printing.JaltaliaBarcode"/> in a printing document: holds the barcode settings that
	/// the <see cref="BarcodeBrickExporter"/> draws.
	/// </summary>
	public sealed class BarcodeBrick : VisualBrick
	{
		/// <summary>Creates the brick for the report control <paramref name="owner"/>, which then puts its state into it.</summary>
		public BarcodeBrick(XRControl owner)
		{
		}

		public string Text { get; set; }

		public BarCodeSymbology Symbology { get; set; } = BarCodeSymbology.Code128;

		public bool ShowText { get; set; }

		/// <summary>Width of the narrowest bar in thousandths of an inch.</summary>
		public int BarWidth { get; set; }

		public bool IsVertical { get; set; }

		public bool IsAutoAdjustBarWidth { get; set; }

		public BrickAlignment BrickAlignment { get; set; }

		public TextAlignment TextAlignment { get; set; }

		public bool IsTransparent { get; set; }

		public Font Font { get; set; }

		public PaddingInfo Padding { get; set; }
	}
}
