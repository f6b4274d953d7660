/*
 * Writes one cell of a sheet row into the Open XML tree and keeps it in step with its row and
 * column. The constructor creates the Cell, places it by column and takes over the column's style.
 * SetValue and SetFormula set the value and data type, with strings going through the shared
 * string table. For dates and whole numbers they also pick a number format from the style sheet.
 * The IExcelColumnSupport members let column removal and left shifts update the cell.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Office.Excel.Internal;
using Jaltalia.Runtime.InteropServices;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Jaltalia.Office.Excel {
	[DebuggerDisplay("Cell {" + nameof(Cell) + ".CellReference}")]
	public sealed class ExcelCellWriter : IExcelColumnSupport {
		private ExcelCellStyle style = ExcelCellStyle.Empty;
		private static readonly char[] quoteChar = new char[] { '"' };

		internal ExcelRowWriter Row { get; }

		public int ColumnIndex { get; private set; }

		internal Cell Cell { get; }

		internal ExcelCellWriter(ExcelRowWriter row, int columnIndex) {
			Row = row;
			ColumnIndex = columnIndex;

			Cell = new Cell() { CellReference = ExcelConvert.GetCellReference(row.RowIndex, columnIndex), CellValue = new CellValue() };
			// Inserting before the nearest cell to the right keeps the row's cells in column
			// order; when no cell lies to the right, the reference is null and the cell goes last.
			row.Row.InsertBefore(Cell, GetInsertBeforeCell(row, columnIndex));

			if (row.Sheet.TryGetColumnWriter(columnIndex, out var columnWriter)) {
				Style = columnWriter.Style;
			}
		}

		private static Cell GetInsertBeforeCell(ExcelRowWriter row, int columnIndex) {
			return
				row.Cells.Where(cellBefore => cellBefore.ColumnIndex > columnIndex)
					.OrderBy(cellBefore => cellBefore.ColumnIndex)
					.Select(cellBefore => cellBefore.Cell)
					.FirstOrDefault();
		}

		[SuppressMessage("Style", "IDE0010:Add missing cases", Justification = "Nur für Sonderbehandlung")]
		public void SetValue<TValue>(TValue value) {
			if (value is object) {
				CellValues dataType = ExcelConvert.GetDataType<TValue>();
				switch (dataType) {
					case CellValues.SharedString:
						Cell.DataType = dataType;
						Cell.CellValue.Text = Row.Sheet.FileWriter.StringTable.GetIndex(GetString(value));
						break;
					case CellValues.Number:
						Cell.DataType = dataType;
						Cell.CellValue.Text = ExcelConvert.ToString(value);
						// Bei Integer muss Format gesetzt werden, um nicht als Gleitkommazahl angezeigt zu werden.
						if (style == ExcelCellStyle.Empty && (typeof(TValue) == typeof(long) || typeof(TValue) == typeof(long?))) {
							Cell.StyleIndex = Row.Sheet.FileWriter.StyleSheet.GetCellFormatId(ExcelNumberFormat.IntegerWithoutSeparator);
						}
						break;
					case CellValues.Date:
						// A date, time or date-time format is chosen from the value only when no
						// style is set, so an explicit style is kept. Clearing DataType leaves the
						// cell untyped, and the standard reads untyped cells as numbers.
						if (style == ExcelCellStyle.Empty) {
							Cell.StyleIndex = GetStyle((DateTime)(object)value);
						}
						Cell.DataType = null;
						Cell.CellValue.Text = ExcelConvert.ToString(value);
						break;
					default:
						Cell.DataType = dataType;
						Cell.CellValue.Text = ExcelConvert.ToString(value);
						break;
				}
			}
			else {
				Cell.DataType = null;
				Cell.CellValue.Text = null;
			}
		}

		public void SetFormula(string value) {
			if (value is null) {
				Cell.DataType = null;
				Cell.CellValue.Text = null;
			}
			else {
				// A leading '=' is dropped unless it is the whole text.
				if (value.StartsWith("=", StringComparison.Ordinal) && value.Length > 1) {
					value = value.Substring(1);
				}
				value = value.Trim();
				Cell.CellFormula = new CellFormula(value);

				if (value.StartsWith("hyperlink(", StringComparison.OrdinalIgnoreCase)) {
					// Takes the text between 'hyperlink(' and the last character and splits it at
					// commas; for example, hyperlink("A","Label") gives two parts, and the cell
					// shows Label as its cached text.
					var convertParams = value.Substring(10, value.Length - 11).Split(',');
					if (convertParams.Length == 2) {
						Cell.DataType = CellValues.InlineString;
						Cell.CellValue.Text = convertParams[1].Trim(quoteChar);
					}
				}
			}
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
				Cell.StyleIndex = value.CellStyleIndex;
				style = value;
			}
		}

		public void MergeWith(ExcelCellWriter other) {
			if (other == this) {
				throw new ArgumentOutOfRangeException(nameof(other), ComponentErrors.CellCanNotBeMergedWithItself);
			}
			Row.Sheet.Merge(new ExcelCellWriter[] { this, other });
		}

		public string GetDisplayText(CultureInfo culture) {
			return Row.Sheet.FileWriter.GetDisplayTextHelper(culture).GetDisplayText(Cell);
		}

		private uint GetStyle(DateTime value) {
			// Midnight is checked first, so a value on the default date at 00:00 gets the date
			// format, while 14:30 on that date gets the time format.
			if (value.TimeOfDay == TimeSpan.Zero) {
				return Row.Sheet.FileWriter.StyleSheet.GetCellFormatId(ExcelNumberFormat.Date);
			}
			else if (value.Date == new DateTime() || value.Date == ComConvert.MinDateTime) {
				return Row.Sheet.FileWriter.StyleSheet.GetCellFormatId(ExcelNumberFormat.Time);
			}
			else {
				return Row.Sheet.FileWriter.StyleSheet.GetCellFormatId(ExcelNumberFormat.DateTime);
			}
		}

		private static string GetString<TValue>(TValue value) {
			if (Jaltalia.Internal.UnboxHelper<TValue>.IsEnum) {
				return ExcelConvert.GetEnumConverter(typeof(TValue)).ToString(value);
			}
			else {
				return (string)(object)value;
			}
		}

		void IExcelColumnSupport.Remove() {
			Cell.Remove();
		}

		void IExcelColumnSupport.ShiftLeft(int offset) {
			// For example, offset 2 moves a cell in column 5 to column 3 and rebuilds its
			// reference.
			ColumnIndex -= offset;
			Cell.CellReference = ExcelConvert.GetCellReference(Row.RowIndex, ColumnIndex);
		}
	}
}
