/*
 * Reads an existing .xlsx workbook through the Open XML SDK and hands out per-sheet readers, each
 * constructed with a reference to this reader. The constructor opens the package read-only, first
 * copying a non-seekable caller stream into memory. The sheet lists, cell-format list and custom
 * formatter map are built on first access and then cached. Number formatting goes from a cell's
 * style index to a cell format, then from its format id to a custom formatter from the stylesheet,
 * a built-in default, or General. Dispose releases the shared-string list, the package, and any
 * stream this object owns.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Collections.Generic;
using Jaltalia.Office.Excel.Internal;
using System.Globalization;
using System.ComponentModel;

namespace Jaltalia.Office.Excel
{
	[DebuggerDisplay("{" + nameof(Filename) + "}")]
	public sealed class ExcelFileReader : IDisposable
	{
		/// <summary>
		/// Holds the FileStream opened by the filename constructor or the in-memory copy of a
		/// non-seekable stream; it stays null when a seekable caller stream is used directly, so
		/// Dispose never closes a stream the caller still owns.
		/// </summary>
		private readonly Stream ownStream;
		private readonly SpreadsheetDocument document;

		// Internal properties in this class, and SheetReader, are initialized lazily because...
		// 1. The XML may not have been loaded and parsed yet, which takes a while.
		// 2. The Sheets collection could be changed while these are lazy!

		private readonly Dictionary<CultureInfo, DisplayTextHelper> displayTextHelpers = new Dictionary<CultureInfo, DisplayTextHelper>();
		private Jaltalia.Collections.Generic.ReadOnlyDictionary<string, ExcelSheetReader> sheetsByName;
		private ReadOnlyCollection<ExcelSheetReader> sheets;
		private ExcelStringList sharedStrings;
		private List<CellFormat> cellFormats;
		private Dictionary<int, IExcelNumberFormatter> numberFormatters;

		internal string Filename { get; }
		internal WorkbookPart WorkbookPart { get; }

		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
		public ExcelFileReader([Localizable(true)] string filename)
			: this(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete), true, filename)
		{
		}

		/// <summary>
		/// "(stream)" stands in as Filename, which is what the debugger display shows.
		/// </summary>
		public ExcelFileReader(Stream stream)
			: this(stream, false, "(stream)")
		{
		}

		private ExcelFileReader(Stream stream, bool isOwnStream, string filename)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			if (isOwnStream)
			{
				this.ownStream = stream;
			}
			else if (!stream.CanSeek)
			{
				ownStream = new MemoryStream();
				stream.CopyTo(ownStream);
				// CopyTo leaves the copy positioned at its end, so it is rewound before the
				// package is opened from it.
				ownStream.Position = 0;
				stream = ownStream;
			}

			Filename = filename;

			// Both library exceptions are rethrown as InvalidDataException, so callers handle a
			// malformed or non-package input through one type, with the original kept as the inner
			// exception.
			try
			{
				this.document = SpreadsheetDocument.Open(stream, false);
			}
			catch (OpenXmlPackageException ex)
			{
				throw new InvalidDataException(ex.Message, ex);
			}
			catch (FileFormatException ex)
			{
				throw new InvalidDataException(ex.Message, ex);
			}

			WorkbookPart = document.WorkbookPart;
		}

		public ReadOnlyCollection<ExcelSheetReader> Sheets => LazyInitializer.EnsureInitialized(ref sheets, CreateSheets);

		private ReadOnlyCollection<ExcelSheetReader> CreateSheets()
		{
			return new ReadOnlyCollection<ExcelSheetReader>(
				WorkbookPart.Workbook.Sheets.OfType<Sheet>()
				.Select(sheet => new ExcelSheetReader(this, sheet)).ToList());
		}

		/// <summary>
		/// Built from Sheets, so both caches share the same reader instances; ToDictionary throws
		/// ArgumentException if two sheets have the same name.
		/// </summary>
		public Jaltalia.Collections.Generic.ReadOnlyDictionary<string, ExcelSheetReader> SheetsByName => LazyInitializer.EnsureInitialized(ref sheetsByName, CreateSheetsByName);

		private Jaltalia.Collections.Generic.ReadOnlyDictionary<string, ExcelSheetReader> CreateSheetsByName()
			=> new Jaltalia.Collections.Generic.ReadOnlyDictionary<string, ExcelSheetReader>(Sheets.ToDictionary(sheet => sheet.Name));

		public ExcelSheetReader this[[Localizable(true)] string sheetName] => SheetsByName[sheetName];

		public ExcelSheetReader this[int sheetIndex] => Sheets[sheetIndex];

		/// <summary>
		/// The shared-string list is created on first use and kept so Dispose can release it.
		/// </summary>
		internal string GetSharedString(string index)
			=> (sharedStrings ?? (sharedStrings = new ExcelStringList(this))).GetString(index);

		internal CellFormat GetCellFormat(int styleIndex)
		{
			var formats = LazyInitializer.EnsureInitialized(ref cellFormats, CreateCellFormats);
			// A style index past the end of the list yields null rather than throwing; with 3
			// formats, index 3 returns null and callers fall back to General.
			if (styleIndex >= formats.Count)
			{
				return null;
			}

			return formats[styleIndex];
		}

		private List<CellFormat> CreateCellFormats()
		{
			var cellStyles = WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats;
			// A stylesheet without a cellXfs element gives an empty list, so every lookup returns
			// null.
			if (cellStyles == null)
			{
				return new List<CellFormat>();
			}

			return cellStyles.OfType<CellFormat>().ToList();
		}

		/// <summary>
		/// Custom formats from the stylesheet take priority, then the built-in formatter for that
		/// id, and General when neither exists.
		/// </summary>
		internal IExcelNumberFormatter GetNumberFormatter(int numberFormatId)
			=> LazyInitializer.EnsureInitialized(ref numberFormatters, CreateNumberFormatters).TryGetValue(numberFormatId, out var result)
			? result
			: DefaultNumberFormatters.GetFormatter(numberFormatId) ?? DefaultNumberFormatters.GeneralFormatter;

		private Dictionary<int, IExcelNumberFormatter> CreateNumberFormatters()
		{
			var numbers = WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats;
			if (numbers == null)
			{
				return new Dictionary<int, IExcelNumberFormatter>();
			}

			// ToDictionary throws if the stylesheet lists the same format id twice.
			return numbers
				.OfType<NumberingFormat>()
				.ToDictionary(nf => (int)nf.NumberFormatId.Value, nf => (IExcelNumberFormatter)new ExcelNumberFormatter(nf.FormatCode));
		}

		/// <summary>
		/// Each of the three checks falls back to General: no style attribute on the cell, a style
		/// index beyond the list, or a cell format without a format id.
		/// </summary>
		internal IExcelNumberFormatter GetNumberFormatterByStyleIndex(DocumentFormat.OpenXml.UInt32Value styleIndex)
		{
			if (styleIndex == null)
			{
				return DefaultNumberFormatters.GeneralFormatter;
			}

			var cellFormat = GetCellFormat((int)styleIndex.Value);
			if (cellFormat == null)
			{
				return DefaultNumberFormatters.GeneralFormatter;
			}

			if (cellFormat.NumberFormatId == null)
			{
				return DefaultNumberFormatters.GeneralFormatter;
			}

			return GetNumberFormatter((int)cellFormat.NumberFormatId.Value);
		}

		/// <summary>
		/// One helper is cached per culture; a null culture resolves to the current culture at call
		/// time and is cached under that culture.
		/// </summary>
		internal DisplayTextHelper GetDisplayTextHelper(CultureInfo culture)
		{
			if (culture == null)
			{
				culture = CultureInfo.CurrentCulture;
			}

			if (!displayTextHelpers.TryGetValue(culture, out var displayTextHelper))
			{
				displayTextHelpers[culture] = displayTextHelper = new DisplayTextHelper(GetSharedString, GetNumberFormatterByStyleIndex, culture);
			}

			return displayTextHelper;
		}

		/// <summary>
		/// The owned stream is disposed last because the package reads from it.
		/// </summary>
		public void Dispose()
		{
			sharedStrings?.Dispose();

			document.Dispose();
			ownStream?.Dispose();
		}
	}
}
