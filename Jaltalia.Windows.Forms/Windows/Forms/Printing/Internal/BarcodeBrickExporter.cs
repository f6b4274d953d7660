/*
 * Draws a barcode brick onto a DevExpress printing surface in three steps: background fill,
 * optional caption, then bars. BarcodeBrickExporter pads the brick rectangle and takes a strip for
 * the caption along the bottom, or along the right edge when vertical, then hands the remaining
 * area to BarcodeRenderer. When IsRuntimeMode is true, that area is converted to device pixels and
 * the bars get whole-pixel widths while the page unit is switched to Pixel. Otherwise fractional
 * widths in document units are used. BarcodeRenderer turns the text into a string of module
 * counts, caches it, and draws alternating filled and empty runs, starting with a filled one.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Jaltalia.Diagnostics;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.BrickExporters;
using XtraPrinting = DevExpress.XtraPrinting;
using DevExpress.Office.Utils;
using DevExpress.XtraPrinting.BarCode.Native;

namespace Jaltalia.Windows.Forms.Printing.Internal
{
	public sealed class BarcodeBrickExporter : BrickExporter
	{
		public override void Draw(IGraphics gr, RectangleF rect)
		{
			if (gr == null)
			{
				throw new ArgumentNullException("gr");
			}

			this.DrawCore(gr, rect);
		}

		private BarcodeBrick BarcodeBrick
		{
			// The exporter's Brick must be a BarcodeBrick, otherwise this cast throws
			// InvalidCastException.
			get { return (BarcodeBrick)this.Brick; }
		}

		private void DrawCore(IGraphics graphics, RectangleF rect)
		{
			// The fill comes before padding is applied, so the padding area also gets the back
			// color.
			if (this.BarcodeBrick.IsTransparent == false)
			{
				using (Brush brush = new SolidBrush(this.BarcodeBrick.BackColor))
				{
					graphics.FillRectangle(brush, rect);
				}
			}

			// A null text leaves only the background. An empty string still goes on to the drawing
			// steps.
			if (this.BarcodeBrick.Text == null)
				return;

			rect = ApplyPadding(rect, this.BarcodeBrick.Padding);

			// One brush is shared, so the caption and the bars both use ForeColor. The finally
			// block disposes it even if drawing throws.
			Brush foreBrush = new SolidBrush(this.BarcodeBrick.ForeColor);
			try
			{
				if (this.BarcodeBrick.ShowText)
				{
					// DrawText returns the rectangle minus the caption strip, so the bars are
					// drawn beside the text rather than over it.
					rect = DrawText(graphics, foreBrush, rect);
				}

				DrawBarcode(graphics, foreBrush, rect);
			}
			finally
			{
				if (foreBrush != null)
				{
					foreBrush.Dispose();
					foreBrush = null;
				}
			}
		}

		/// <summary>
		/// Example: rect (10,10,100,50) with padding Left 2, Right 3, Top 1, Bottom 4 gives
		/// (12,11,95,45).
		/// </summary>
		private static RectangleF ApplyPadding(RectangleF rect, PaddingInfo padding)
		{
			rect.X += padding.Left;
			rect.Y += padding.Top;
			rect.Width -= (padding.Left + padding.Right);
			rect.Height -= (padding.Top + padding.Bottom);
			return rect;
		}

		private RectangleF DrawText(IGraphics graphics, Brush brush, RectangleF rect)
		{
			// The size is measured in the current page unit, so it can be subtracted directly from
			// rect.
			SizeF size = graphics.MeasureString(this.BarcodeBrick.Text, this.BarcodeBrick.Font, graphics.PageUnit);
			PointF location;
			using (StringFormat sf = new StringFormat()) {
				if (this.BarcodeBrick.IsVertical)
				{
					// In vertical mode the text is drawn with DirectionVertical, so its measured
					// height is used as the strip width. Its measured width is aligned along
					// rect.Height.
					rect.Width -= size.Height;
					location = new PointF(rect.Right, rect.Y + GetTextOffset(rect.Height, size.Width));
					sf.FormatFlags = StringFormatFlags.DirectionVertical;
				}
				else
				{
					// Location Y is the new rect.Bottom, which is the top edge of the caption
					// strip below the bars.
					rect.Height -= size.Height;
					location = new PointF(rect.X + GetTextOffset(rect.Width, size.Width), rect.Bottom);
				}
				graphics.DrawString(this.BarcodeBrick.Text, this.BarcodeBrick.Font, brush, location, sf);
			}
			return rect;
		}

		private void DrawBarcode(IGraphics graphics, Brush brush, RectangleF rect)
		{
			BarcodeRenderer barcodeRenderer = new BarcodeRenderer(this.BarcodeBrick.Text, this.BarcodeBrick.Symbology);
			if (EnvironmentHelper.IsRuntimeMode)
			{
				GraphicsUnit origPageUnit = graphics.PageUnit;
				try
				{
					float dpiX;
					float dpiY;
					// DPI is read from the underlying GDI+ Graphics when available. Any other
					// surface is treated as 96 DPI.
					GdiGraphics gdiGraphics = graphics as GdiGraphics;
					if (gdiGraphics != null)
					{
						dpiX = gdiGraphics.Graphics.DpiX;
						dpiY = gdiGraphics.Graphics.DpiY;
					}
					else
					{
						dpiX = dpiY = 96.0f;
					}

					// Truncate drops fractional pixels, so the pixel rectangle can be up to one
					// pixel smaller than the document area.
					Rectangle pixelRect = Rectangle.Truncate(Units.DocumentsToPixels(rect, dpiX, dpiY));
					int runtimeEffectiveBarWidth = this.BarcodeBrick.IsVertical ? 
						GetRuntimeEffectiveBarWidth(pixelRect.Height, barcodeRenderer.PatternWidth, dpiY) :
						GetRuntimeEffectiveBarWidth(pixelRect.Width, barcodeRenderer.PatternWidth, dpiX);

					// Draw passes integer pixel coordinates, so the page unit must be Pixel while
					// it runs. The finally block restores the original unit so later drawing is
					// unaffected.
					graphics.PageUnit = GraphicsUnit.Pixel;

					barcodeRenderer.Draw(
						graphics,
						brush,
						pixelRect,
						runtimeEffectiveBarWidth,
						this.BarcodeBrick.IsVertical,
						this.BarcodeBrick.BrickAlignment);
				}
				finally
				{
					graphics.PageUnit = origPageUnit;
				}
			}
			else
			{
				// 오류 문제로 해상도 60 ~ 120까지 정상적으로 연산 처리가능하도록 처리
				float designTimeEffectiveBarWidth = this.BarcodeBrick.IsVertical ?
							GetDesignTimeEffectiveBarWidth(rect.Height, barcodeRenderer.PatternWidth) : 
							GetDesignTimeEffectiveBarWidth(rect.Width, barcodeRenderer.PatternWidth);

				barcodeRenderer.DrawF(
					graphics,
					brush,
					rect,
					designTimeEffectiveBarWidth,
					this.BarcodeBrick.IsVertical,
					this.BarcodeBrick.BrickAlignment);
			}
		}

		/// <summary>
		/// Only the horizontal part of TextAlignment matters. With range 100 and text 40, Left
		/// gives 0, Right gives 60, and anything else gives 30.
		/// </summary>
		private float GetTextOffset(float rangeWidth, float textWidth)
		{
			float offset;
			switch (this.BarcodeBrick.TextAlignment)
			{
				case TextAlignment.TopLeft:
				case TextAlignment.MiddleLeft:
				case TextAlignment.BottomLeft:
					offset = 0.0f;
					break;
				case TextAlignment.TopRight:
				case TextAlignment.MiddleRight:
				case TextAlignment.BottomRight:
					offset = rangeWidth - textWidth;
					break;
				default:
					offset = (rangeWidth - textWidth) / 2.0f;
					break;
			}
			return offset;
		}

		/// <summary>
		/// BarWidth is divided by 1000 before the inch conversion, so it is in thousandths of an
		/// inch. Example at 96 DPI: BarWidth 10 is 0.01 in, or 0.96 px, which truncates to 0 and is
		/// then raised to 1. With auto-adjust, a 200-module pattern in 150 px at width 1 gives
		/// 150/200 = 0, which is also raised to 1.
		/// </summary>
		private int GetRuntimeEffectiveBarWidth(int rangeWidth, int patternWidth, float dpi)
		{
			int barWidthPixels = (int)Math.Truncate(Units.DocumentsToPixelsF(Units.InchesToDocumentsF(this.BarcodeBrick.BarWidth / 1000.0f), dpi));
			if (this.BarcodeBrick.IsAutoAdjustBarWidth && barWidthPixels * patternWidth > rangeWidth)
			{
				barWidthPixels = rangeWidth / patternWidth;
			}
			if (barWidthPixels <= 0)
			{
				barWidthPixels = 1;
			}
			return barWidthPixels;
		}

		/// <summary>
		/// This stays in document units with no truncation and no minimum, so the result can be
		/// fractional.
		/// </summary>
		private float GetDesignTimeEffectiveBarWidth(float rangeWidth, int patternWidth)
		{
			float barWidthPixels = Units.InchesToDocumentsF(this.BarcodeBrick.BarWidth / 1000.0f);
			if (this.BarcodeBrick.IsAutoAdjustBarWidth && barWidthPixels * patternWidth > rangeWidth)
			{
				barWidthPixels = rangeWidth / patternWidth;
			}
			return barWidthPixels;
		}
	}

	internal sealed class BarcodeRenderer
	{
		private readonly string text;
		private readonly DevExpress.XtraPrinting.BarCode.Native.BarCodeSymbology symbology;

		private string patternString;
		private byte[] patternBytes;
		/// <summary>
		/// Zero means the width has not been computed yet. A pattern whose counts sum to 0 is
		/// therefore summed again on every read.
		/// </summary>
		private int patternWidth;

		public BarcodeRenderer(string text, DevExpress.XtraPrinting.BarCode.Native.BarCodeSymbology symbology)
		{
			this.text = text;
			this.symbology = symbology;
		}

		public string PatternString
		{
			get { return this.patternString ?? (this.patternString = CalculatePatternString()); }
		}

		public byte[] PatternBytes
		{
			get { return this.patternBytes ?? (this.patternBytes = CalculatePatternBytes()); }
		}

		public int PatternWidth
		{
			get
			{
				if (this.patternWidth == 0)
				{
					// The sum of all run lengths is the pattern width in modules; for example
					// {2,1,2} gives 5.
					return this.patternWidth = this.PatternBytes.Sum(b => b);
				}
				return this.patternWidth;
			}
		}

		public void Draw(IGraphics graphics, Brush brush, Rectangle rect, int barWidth, bool vertical, BrickAlignment alignment)
		{
			if (vertical)
			{
				// Vertical bars stack upward from rect.Bottom minus the offset, so Near alignment
				// places the pattern at the bottom.
				this.DrawVertical(graphics, brush, rect.X, rect.Bottom - GetOffset(rect.Height, barWidth, alignment), rect.Width, barWidth);
			}
			else
			{
				this.DrawHorizontal(graphics, brush, rect.X + GetOffset(rect.Width, barWidth, alignment), rect.Y, rect.Height, barWidth);
			}
		}

		/// <summary>
		/// 최소 screenResolution이 60 ~ 120까지 정상적으로 처리 가능하도록 처리
		/// </summary>
		public void DrawF(IGraphics graphics, Brush brush, RectangleF rect, float barWidth, bool vertical, BrickAlignment alignment)
		{
			if (vertical)
			{
				this.DrawVerticalF(graphics, brush, rect.X, rect.Bottom - GetOffsetF(rect.Height, barWidth, alignment), rect.Width, barWidth);
			}
			else
			{
				this.DrawHorizontalF(graphics, brush, rect.X + GetOffsetF(rect.Width, barWidth, alignment), rect.Y, rect.Height, barWidth);
			}
		}

		/// <summary>
		/// Example: width 300, PatternWidth 100, barWidth 2 gives 0 for Near, 100 for Far and 50
		/// otherwise. An odd remainder is truncated by the integer division.
		/// </summary>
		private int GetOffset(int width, int barWidth, BrickAlignment alignment)
		{
			int offset;
			switch (alignment)
			{
				case BrickAlignment.Near: 
					offset = 0;
					break;
				case BrickAlignment.Far: 
					offset = width - this.PatternWidth * barWidth;
					break;
				default:
					offset = (width - this.PatternWidth * barWidth) / 2;
					break;
			}
			return offset;
		}

		private float GetOffsetF(float width, float barWidth, BrickAlignment alignment)
		{
			float offset;
			switch (alignment)
			{
				case BrickAlignment.Near:
					offset = 0;
					break;
				case BrickAlignment.Far:
					offset = width - this.PatternWidth * barWidth;
					break;
				default:
					offset = (width - this.PatternWidth * barWidth) / 2.0f;
					break;
			}
			return offset;
		}

		private void DrawHorizontal(IGraphics graphics, Brush brush, int left, int top, int height, int barWidth)
		{
			// Runs alternate between filled and empty, starting with filled. pos advances by each
			// run's length whether or not it is filled.
			int pos = left;
			bool fill = true;
			foreach (byte data in this.PatternBytes)
			{
				int barLength = data * barWidth;
				if (fill)
				{
					graphics.FillRectangle(brush, pos, top, barLength, height);
				}
				pos += barLength;
				fill = !fill;
			}
		}

		private void DrawHorizontalF(IGraphics graphics, Brush brush, float left, float top, float height, float barWidth)
		{
			float pos = left;
			bool fill = true;
			foreach (byte data in this.PatternBytes)
			{
				float barLength = data * barWidth;
				if (fill)
				{
					graphics.FillRectangle(brush, pos, top, barLength, height);
				}
				pos += barLength;
				fill = !fill;
			}
		}

		private void DrawVertical(IGraphics graphics, Brush brush, int left, int bottom, int width, int barWidth)
		{
			// Starting at bottom - 1, pos is moved up by a run before that run is filled, so each
			// run covers from pos to pos plus its length.
			int pos = bottom - 1;
			bool fill = true;
			foreach (byte data in this.PatternBytes)
			{
				int barLength = data * barWidth;
				pos -= barLength;
				if (fill)
				{
					graphics.FillRectangle(brush, left, pos, width, barLength);
				}
				fill = !fill;
			}
		}

		private void DrawVerticalF(IGraphics graphics, Brush brush, float left, float bottom, float width, float barWidth)
		{
			float pos = bottom - 1.0f;
			bool fill = true;
			foreach (byte data in this.PatternBytes)
			{
				float barLength = data * barWidth;
				pos -= barLength;
				if (fill)
				{
					graphics.FillRectangle(brush, left, pos, width, barLength);
				}
				fill = !fill;
			}
		}

		private string CalculatePatternString()
		{
			switch (this.symbology)
			{
				case DevExpress.XtraPrinting.BarCode.Native.BarCodeSymbology.Code128:
					return Code128Calculator.CalculateBarcode(this.text);
				default:
					// Only Code128 is supported; any other symbology throws.
					throw new ArgumentOutOfRangeException(JaltaliaErrors.UnknownEnumMember.FormatWith(this.symbology));
			}
		}

		private byte[] CalculatePatternBytes()
		{
			byte[] patterns = new byte[this.PatternString.Length];
			for (int i = 0; i < this.PatternString.Length; i++)
			{
				// Each character becomes its value minus '0'; for example "211" gives {2,1,1}.
				patterns[i] = (byte)(this.PatternString[i] - '0');
			}
			return patterns;
		}
	}
}
