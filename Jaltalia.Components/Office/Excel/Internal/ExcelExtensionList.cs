/*
 * Builds a worksheet extension list holding one extension whose only child is a data validations
 * container, created empty in the constructor. Validators made through either CreateValidator
 * overload are appended to that container, and its Count is raised once per validator so it
 * matches the number appended here.
 */
namespace Jaltalia.Office.Excel.Internal
{
    using DocumentFormat.OpenXml.Office2010.Excel;
    using DocumentFormat.OpenXml.Spreadsheet;
    using DataValidations = DocumentFormat.OpenXml.Office2010.Excel.DataValidations;

    internal sealed class ExcelExtensionList
    {
        /// <summary>
        /// Used as the Uri of the single extension element built in the constructor.
        /// </summary>
        private const string ValidationExtensionGuid = "{CCE6A557-97BC-4b89-ADB6-D9C93CAAB3DF}";

        private readonly ExcelSheetWriter sheet;
        private readonly DataValidations dataValidations;

        internal ExcelExtensionList(ExcelSheetWriter sheet)
        {
            this.sheet = sheet;

            var validations = new WorksheetExtension { Uri = ValidationExtensionGuid };
            validations.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");

            this.dataValidations = new DataValidations { Count = 0U };
            this.dataValidations.AddNamespaceDeclaration("xm", "http://schemas.microsoft.com/office/excel/2006/main");

            validations.Append(this.dataValidations);
            this.WorksheetExtensionList.Append(validations);
        }

        internal WorksheetExtensionList WorksheetExtensionList { get; } = new WorksheetExtensionList();

        /// <summary>
        /// Both overloads go through here so appending and counting stay together; the validator is
        /// returned so callers can configure it further.
        /// </summary>
        private ExcelValidator AddValidator(ExcelValidator validator)
        {
            this.dataValidations.Append(validator.DataValidation);
            this.dataValidations.Count++;

            return validator;
        }

        internal ExcelValidator CreateValidator(ExcelCellWriter start, ExcelCellWriter end)
        {
            return this.AddValidator(new ExcelValidator(this.sheet, start, end));
        }

        internal ExcelValidator CreateValidator(ExcelColumnWriter sourceColumn)
        {
            return this.AddValidator(new ExcelValidator(this.sheet, sourceColumn));
        }
    }
}
