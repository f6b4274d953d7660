/*
 * Wraps an OpenXML list-type DataValidation that allows blanks and takes its allowed values from a
 * fixed reference, either to a cell range or to a whole column. The private constructor appends
 * the formula element and then an empty ReferenceSequence. Setting ErrorTitle or ErrorMessage
 * calls AdjustShowErrorMessage after each change.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office.Excel;
using DocumentFormat.OpenXml.Office2010.Excel;

namespace Jaltalia.Office.Excel
{
	public sealed partial class ExcelValidator
	{
		private readonly ExcelSheetWriter sheet;

		private readonly ReferenceSequence referenceSequence;

		internal DataValidation DataValidation { get; }

		private ExcelValidator(ExcelSheetWriter sheet, string formula)
		{
			this.sheet = sheet;
			DataValidation = new DataValidation
			{
				Type = DocumentFormat.OpenXml.Spreadsheet.DataValidationValues.List,
				AllowBlank = true
			};
			DataValidationForumla1 element = new DataValidationForumla1();
			element.Append(new Formula(formula));
			referenceSequence = new ReferenceSequence();
			DataValidation.Append(element);
			DataValidation.Append(referenceSequence);
		}

		/// <summary>
		/// The reference uses the sheet name of start's row, so the list source can lie on a sheet
		/// other than the sheet writer passed in.
		/// </summary>
		internal ExcelValidator(ExcelSheetWriter sheet, ExcelCellWriter start, ExcelCellWriter end)
			: this(sheet, ExcelConvert.GetFixedRangeReference(start.Row.Sheet.Name, start.Row.RowIndex, start.ColumnIndex, end.Row.RowIndex, end.ColumnIndex))
		{
		}

		internal ExcelValidator(ExcelSheetWriter sheet, ExcelColumnWriter sourceColumn)
			: this(sheet, ExcelConvert.GetFixedColumnReference(sourceColumn.Sheet.Name, sourceColumn.ColumnIndex))
		{
		}

		public string? InputHint => GetString(DataValidation.Prompt);

		public string? ErrorTitle
		{
			get
			{
				return GetString(DataValidation.ErrorTitle);
			}
			set
			{
				DataValidation.ErrorTitle = value;
				AdjustShowErrorMessage();
			}
		}

		public string? ErrorMessage
		{
			get
			{
				return GetString(DataValidation.Error);
			}
			set
			{
				DataValidation.Error = value;
				AdjustShowErrorMessage();
			}
		}
	}
}
