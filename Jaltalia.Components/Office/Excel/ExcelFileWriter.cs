/*
 * Builds a new .xlsx package through the Open XML SDK and writes it to a temporary export file, a
 * named file or a caller's stream. The constructor creates the workbook with its child elements
 * appended in schema order, plus a shared string table and a styles part bound to an
 * ExcelStyleSheet. AddSheet creates ExcelSheetWriter objects that receive this writer. The active
 * tab and sheet-scoped defined names refer to a sheet by its position in the internal list. Save
 * writes the workbook element, and Dispose closes the package.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Diagnostics;
using Jaltalia.Office.Excel.Internal;

namespace Jaltalia.Office.Excel
{
	[DebuggerDisplay("{" + nameof(Filename) + "}")]
	public sealed class ExcelFileWriter : IDisposable
	{
		/// <summary>
		/// The largest number of characters a single Excel cell can hold.
		/// </summary>
		public const int MaxCellStringLength = 32767;

		private readonly Dictionary<CultureInfo, DisplayTextHelper> displayTextHelpers = new Dictionary<CultureInfo, DisplayTextHelper>();
		private readonly SpreadsheetDocument document;
		private readonly WorkbookView view;
		/// <summary>
		/// Backs the read-only Sheets view; a sheet's index here is stored as the active tab and as
		/// a defined name's LocalSheetId, so the order matters.
		/// </summary>
		private readonly List<ExcelSheetWriter> sheetList;
		private readonly DefinedNames definedNames;

		internal WorkbookPart WorkbookPart { get; }
		internal Sheets ExcelSheets { get; }
		internal string Filename { get; }
		internal ExcelStringTable StringTable { get; }
		public ExcelStyleSheet StyleSheet { get; }
		public ReadOnlyCollection<ExcelSheetWriter> Sheets { get; }

		/// <summary>
		/// Creates a new instance of the ExcelFileWriter class that will save to a temp file.
		/// </summary>
		public ExcelFileWriter()
			: this(EnvironmentHelper.GetFilenameForExport(".xlsx"))
		{
		}

		/// <summary>
		/// Creates a new instance of the ExcelFileWriter class that will save to a stream.
		/// </summary>
		public ExcelFileWriter(Stream stream)
			: this(SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook), "(stream)")
		{
		}

		/// <summary>
		/// Creates a new instance of the ExcelFileWriter class that will save to a file.
		/// </summary>
		/// <param name="filename">The filename to save to.</param>
		public ExcelFileWriter([Localizable(true)] string filename)
			: this(SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.Workbook), filename)
		{
		}

		private ExcelFileWriter(SpreadsheetDocument document, string filename)
		{
			this.document = document;
			this.Filename = filename;
			this.sheetList = new List<ExcelSheetWriter>();
			this.Sheets = new ReadOnlyCollection<ExcelSheetWriter>(sheetList);

			this.WorkbookPart = document.AddWorkbookPart();
			this.WorkbookPart.Workbook = new Workbook();
			// Declares the relationships namespace under the "r" prefix, so relationship-id
			// attributes such as those on sheet entries serialize with that prefix.
			this.WorkbookPart.Workbook.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

			var fileVersion = new FileVersion
			{
				ApplicationName = "xl",
				LastEdited = "5",
				LowestEdited = "5",
				BuildVersion = "9302"
			};

			this.ExcelSheets = new Sheets();
			// The shared string part is created before the workbook children are appended;
			// ExcelStringTable wraps its table so sheet writers can add strings to it.
			var sharedStringTablePart = document.WorkbookPart.AddNewPart<SharedStringTablePart>();
			sharedStringTablePart.SharedStringTable = new SharedStringTable();
			this.StringTable = new ExcelStringTable(sharedStringTablePart.SharedStringTable);

			// Initialize these in this order so OpenXmlSchemaValidator doesn't complain about their order
			document.WorkbookPart.Workbook.Append(fileVersion);
			document.WorkbookPart.Workbook.Append(new WorkbookProperties());
			this.view = new WorkbookView() { ActiveTab = 0 };
			document.WorkbookPart.Workbook.Append(new BookViews(this.view));
			document.WorkbookPart.Workbook.Append(this.ExcelSheets);
			// Kept as a field so SetDefinedName can append entries later while the element stays
			// between Sheets and CalculationProperties.
			this.WorkbookPart.Workbook.Append(this.definedNames = new DefinedNames());
			document.WorkbookPart.Workbook.Append(new CalculationProperties());

			this.StyleSheet = new ExcelStyleSheet();
			this.WorkbookPart.AddNewPart<WorkbookStylesPart>();
			// The styles part's root is the same object ExcelStyleSheet exposes, so later changes
			// through StyleSheet end up in this part.
			this.WorkbookPart.WorkbookStylesPart.Stylesheet = this.StyleSheet.StyleSheet;
		}

		/// <summary>
		/// Adds a sheet with the given name after the existing ones.
		/// </summary>
		public ExcelSheetWriter AddSheet([Localizable(true)] string name)
		{
			var sheet = new ExcelSheetWriter(this, name);
			sheetList.Add(sheet);
			return sheet;
		}

		public void Save()
		{
			// Writes only the workbook element back to its part.
			WorkbookPart.Workbook.Save();
		}

		public ExcelSheetWriter ActiveTab
		{
			// Maps the stored tab index back to the sheet at that position; a null index means no
			// active tab.
			get => this.view.ActiveTab == null ? null : sheetList[(int)this.view.ActiveTab.Value];
			set
			{
				if (value == null)
				{
					view.ActiveTab = null;
				}
				else
				{
					view.ActiveTab = (uint)sheetList.IndexOf(value);
					// Marks only the chosen sheet's tab as selected and clears the rest, so the
					// workbook never shows two selected tabs.
					sheetList.ForEach(sheet => { sheet.IsTabSelected = sheet == value; });
				}
			}
		}

		internal void SetDefinedName(ExcelSheetWriter sheet, string name, string value)
		{
			// LocalSheetId is the sheet's zero-based position, so a name is unique per sheet:
			// calling this twice for the second sheet with name "X" leaves one entry with
			// LocalSheetId 1 holding the text from the second call.
			var localSheetId = (uint)sheetList.IndexOf(sheet);
			var definedName = definedNames.Elements<DefinedName>().FirstOrDefault(defName => defName.Name == name && defName.LocalSheetId == localSheetId);
			if (definedName == null)
			{
				definedNames.Append(definedName = new DefinedName() { Name = name, LocalSheetId = localSheetId });
			}

			definedName.Text = value;
		}

		internal DisplayTextHelper GetDisplayTextHelper(CultureInfo culture)
		{
			if (culture == null)
			{
				culture = CultureInfo.CurrentCulture;
			}

			if (!displayTextHelpers.TryGetValue(culture, out var displayTextHelper))
			{
				// Unlike the reader, this helper resolves strings from the string table being
				// built and formatters from the style sheet being built.
				displayTextHelpers[culture] = displayTextHelper = new DisplayTextHelper(StringTable.GetString, StyleSheet.GetNumberFormatterByStyleIndex, culture);
			}

			return displayTextHelper;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Closes the package.
			document.Dispose();
		}

		#endregion
	}
}
