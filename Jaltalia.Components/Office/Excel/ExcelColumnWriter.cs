/*
 * Describes one sheet column as an Open XML Column element covering a single column, and writes
 * width, best fit and style straight into that element. AutoFit measures the display text of this
 * column's cell in every row and sets the width from the widest one.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Office.Excel.Internal;
using System;
using System.Drawing;
using System.Globalization;

namespace Jaltalia.Office.Excel {
	public sealed class ExcelColumnWriter : IExcelColumnSupport {
		private const double DefaultWidth = 11.71;

		private ExcelCellStyle style = ExcelCellStyle.Empty;

		internal ExcelSheetWriter Sheet { get; }

		public int ColumnIndex { get; private set; }

		internal Column Column { get; }

		internal ExcelColumnWriter(ExcelSheetWriter sheet, int columnIndex) {
			Sheet = sheet;
			ColumnIndex = columnIndex;

			// Min and Max are 1-based while ColumnIndex starts at 0, so index 0 gives Min = Max =
			// 1.
			Column = new Column() { Min = (uint)(columnIndex + 1), Max = (uint)(columnIndex + 1), Width = DefaultWidth };
		}

		public bool BestFit {
			get { return Column.BestFit != null && Column.BestFit.Value; }
			set { Column.BestFit = value; }
		}

		public double Width {
			get { return Column.Width; }
			set {
				Column.Width = value;
				Column.CustomWidth = true;
			}
		}

		/// <summary>
		/// Format and Style both write Column.Style, so whichever is set last wins; setting Format
		/// leaves the style field unchanged.
		/// </summary>
		public ExcelNumberFormat Format {
			get { return Sheet.FileWriter.StyleSheet.GetNumberFormat(Column.Style?.Value ?? 0); }
			set { Column.Style = Sheet.FileWriter.StyleSheet.GetCellFormatId(value); }
		}

		public ExcelCellStyle Style {
			get { return style; }
			set {
				if (value == null) {
					value = ExcelCellStyle.Empty;
				}
				if (style == value) {
					return;
				}
				Column.Style = value.CellStyleIndex;
				style = value;
			}
		}

		public void AutoFit(CultureInfo culture, FontCache fontCache, Graphics graphics) {
			if (fontCache == null) {
				throw new ArgumentNullException(nameof(fontCache));
			}
			if (graphics == null) {
				throw new ArgumentNullException(nameof(graphics));
			}

			float maxWidth = 0f;
			for (int i = 0; i < Sheet.RowCount; i++) {
				ExcelCellWriter cell = Sheet[i][ColumnIndex];
				float width = graphics.MeasureString(cell.GetDisplayText(culture), fontCache.GetFont(cell.Style)).Width;
				maxWidth = Math.Max(maxWidth, width);
			}
			// The measured width is scaled by 0.14; for example, a widest text of 100 gives a
			// width of 14.
			Width = maxWidth * 0.14;
			BestFit = true;
		}

		void IExcelColumnSupport.Remove() {
			Column.Remove();
		}

		void IExcelColumnSupport.ShiftLeft(int offset) {
			ColumnIndex -= offset;
			Column.Min -= (uint)offset;
			Column.Max -= (uint)offset;
		}
	}
}
