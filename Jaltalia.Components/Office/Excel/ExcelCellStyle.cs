/*
 * Holds one spreadsheet cell style as an index into the workbook's cell formats, and builds the
 * Open XML fill, border and cell format elements such a style is made from. CreateCellFormat links
 * font, fill and border by their ids and adds an alignment child only when needed. It uses
 * GetAlignment to split a ContentAlignment into its vertical and horizontal parts. Empty stands
 * for index 0, the format a cell has when no style is chosen.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Runtime.InteropServices;
using System.Diagnostics;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Linq;

namespace Jaltalia.Office.Excel {
	[DebuggerDisplay("Style {" + nameof(CellStyleIndex) + "}")]
	public sealed partial class ExcelCellStyle {
		/// <summary>
		/// The writers' Style setters turn null into this instance, so comparing with Empty tells
		/// whether a cell has no explicit style.
		/// </summary>
		public static ExcelCellStyle Empty { get; } = new ExcelCellStyle();

		internal UInt32Value CellStyleIndex { get; }

		private ExcelCellStyle() {
			CellStyleIndex = 0;
		}

		private static Fill CreateFill(Color fillColor) {
			// A solid pattern takes its color from the foreground color, so the given color goes
			// there.
			Fill fill = new Fill(new OpenXmlElement[] {
				new PatternFill(CreateColor<ForegroundColor>(fillColor)) { PatternType = PatternValues.Solid }
			});
			return fill;
		}

		private static Border CreateBorder(BorderStyleValues style) {
			// All four sides get the same line style, and the diagonal has no line.
			Border border = new Border(new OpenXmlElement[] {
				new LeftBorder() { Style = style },
				new RightBorder() { Style = style },
				new TopBorder() { Style = style },
				new BottomBorder() { Style = style },
				new DiagonalBorder() { Style = BorderStyleValues.None }
			});
			return border;
		}

		private static CellFormat CreateCellFormat(UInt32Value fontId, UInt32Value fillId, UInt32Value borderId, ContentAlignment? alignment, bool wrapText, uint numberFormatId, int textRotation) {
			// A number format id of 0 leaves ApplyNumberFormat unset, so the cell keeps the
			// general format.
			CellFormat cellFormat = new CellFormat() { NumberFormatId = numberFormatId };
			if (numberFormatId > 0) {
				cellFormat.ApplyNumberFormat = true;
			}

			// A null id falls back to entry 0 without the apply flag, and the fill below is
			// handled the same way.
			if (fontId is object) {
				cellFormat.FontId = fontId;
				cellFormat.ApplyFont = true;
			}
			else {
				cellFormat.FontId = 0;
			}

			if (fillId is object) {
				cellFormat.FillId = fillId;
				cellFormat.ApplyFill = true;
			}
			else {
				cellFormat.FillId = 0;
			}

			if (borderId is object) {
				cellFormat.BorderId = borderId;
				cellFormat.ApplyBorder = true;
			}
			else {
				cellFormat.BorderId = default;
			}

			// The alignment child is added only when one of its three settings differs from the
			// default; for example, wrapText false, no alignment and rotation 0 give a format
			// without one.
			if (wrapText || alignment.HasValue || textRotation != 0) {
				cellFormat.ApplyAlignment = true;

				Alignment alignmentElement = new Alignment() { WrapText = wrapText };
				if (alignment.HasValue) {
					(EnumValue<VerticalAlignmentValues> vertical, EnumValue<HorizontalAlignmentValues> horizontal) = GetAlignment(alignment.Value);
					alignmentElement.Vertical = vertical;
					alignmentElement.Horizontal = horizontal;
				}
				if (textRotation != 0) {
					alignmentElement.TextRotation = (uint)textRotation;
				}
				cellFormat.Append(alignmentElement);
			}

			cellFormat.FormatId = 0;
			return cellFormat;
		}

		private static (VerticalAlignmentValues vertical, HorizontalAlignmentValues horizontal) GetAlignment(ContentAlignment alignment) {
			switch (alignment) {
				case ContentAlignment.BottomCenter: return (VerticalAlignmentValues.Bottom, HorizontalAlignmentValues.Center);
				case ContentAlignment.BottomLeft: return (VerticalAlignmentValues.Bottom, HorizontalAlignmentValues.Left);
				case ContentAlignment.BottomRight: return (VerticalAlignmentValues.Bottom, HorizontalAlignmentValues.Right);
				case ContentAlignment.MiddleCenter: return (VerticalAlignmentValues.Center, HorizontalAlignmentValues.Center);
				case ContentAlignment.MiddleLeft: return (VerticalAlignmentValues.Center, HorizontalAlignmentValues.Left);
				case ContentAlignment.MiddleRight: return (VerticalAlignmentValues.Center, HorizontalAlignmentValues.Right);
				case ContentAlignment.TopCenter: return (VerticalAlignmentValues.Top, HorizontalAlignmentValues.Center);
				case ContentAlignment.TopLeft: return (VerticalAlignmentValues.Top, HorizontalAlignmentValues.Left);
				case ContentAlignment.TopRight: return (VerticalAlignmentValues.Top, HorizontalAlignmentValues.Right);
				// ContentAlignment is a flags enum, so combined values such as TopLeft | TopRight
				// land here and throw.
				default: throw BasicExceptionBuilder.SwitchClauseDefaultError(alignment);
			}
		}
	}
}
