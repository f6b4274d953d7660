/*
 * Builds an OpenXML Stylesheet with one font, two fills, one border, a Normal cell style and a
 * growing list of cell formats, and maps number formats to cell format indexes. The constructor
 * registers the Default number format first, then appends the parts. GetCellFormatId reuses one
 * index per ExcelNumberFormat, or adds a CellFormat through CreateCellFormatId, which keeps
 * cellFormatList and the CellFormats element in step. Reading runs from a style index to its
 * CellFormat and number format id, then to a built-in formatter below 100 or to a cached formatter
 * built from the custom NumberingFormats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Office.Excel.Internal;

namespace Jaltalia.Office.Excel
{
	public sealed class ExcelStyleSheet
	{
		/// <summary>
		/// Ids below this go to the built-in formatters; custom numbering formats are numbered from
		/// here up, so 100 is the first id GetNumberFormatId hands out.
		/// </summary>
		private const int firstNumberFormatId = 100;

		/// <summary>
		/// Holds the same formats in the same order as the children of cellFormats, so a style
		/// index finds its CellFormat by position.
		/// </summary>
		private readonly List<CellFormat> cellFormatList;

		private readonly CellFormats cellFormats;

		/// <summary>
		/// Cell format index already created for each ExcelNumberFormat; GetNumberFormat searches
		/// it by value.
		/// </summary>
		private readonly Dictionary<ExcelNumberFormat, uint> defaultCellFormats;

		private uint nextNumberFormatId;

		/// <summary>
		/// Built lazily from StyleSheet.NumberingFormats and reset to null when GetNumberFormatId
		/// adds a format, so the next lookup rebuilds it.
		/// </summary>
		private Dictionary<int, IExcelNumberFormatter>? numberFormatterCache;

		internal Stylesheet StyleSheet { get; }

		internal ExcelStyleSheet()
		{
			cellFormatList = new List<CellFormat>();
			cellFormats = new CellFormats
			{
				Count = 0u
			};
			defaultCellFormats = new Dictionary<ExcelNumberFormat, uint>();
			nextNumberFormatId = firstNumberFormatId;
			StyleSheet = new Stylesheet();
			Fonts fonts = CreateFonts();
			Fills fills = new Fills(CreateFill(PatternValues.None), CreateFill(PatternValues.Gray125))
			{
				Count = 2u
			};
			Borders borders = CreateBorders();
			CellStyleFormats cellStyleFormats = new CellStyleFormats
			{
				Count = 1u
			};
			CellFormat cellFormatWithNumberFormat = CreateCellFormat(ExcelNumberFormat.Default);
			cellStyleFormats.Append(cellFormatWithNumberFormat);
			// Registering Default before any other format gives it cell format index 0.
			GetCellFormatId(ExcelNumberFormat.Default);
			CellStyles cellStyles = CreateCellStyles();
			DifferentialFormats differentialFormats = new DifferentialFormats
			{
				Count = 0u
			};
			TableStyles tableStyles = new TableStyles
			{
				Count = 0u,
				DefaultTableStyle = "TableStyleMedium9",
				DefaultPivotStyle = "PivotStyleLight16"
			};
			// The parts are appended in the element order the spreadsheet schema sets for a
			// stylesheet; numbering formats go in later through the NumberingFormats property.
			StyleSheet.Append(fonts);
			StyleSheet.Append(fills);
			StyleSheet.Append(borders);
			StyleSheet.Append(cellStyleFormats);
			StyleSheet.Append(cellFormats);
			StyleSheet.Append(cellStyles);
			StyleSheet.Append(differentialFormats);
			StyleSheet.Append(tableStyles);
		}

		private static Fonts CreateFonts()
		{
			return new Fonts(new Font())
			{
				Count = 1u
			};
		}

		private static Fill CreateFill(PatternValues patternType)
		{
			return new Fill(new OpenXmlElement[1]
			{
				new PatternFill
				{
					PatternType = patternType
				}
			});
		}

		private static Borders CreateBorders()
		{
			return new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()))
			{
				Count = 1u
			};
		}

		/// <summary>
		/// On a fresh sheet Default has already taken 0, so the first other format asked for gets
		/// 1, and asking again returns 1 without adding anything.
		/// </summary>
		internal uint GetCellFormatId(ExcelNumberFormat numberFormat)
		{
			if (defaultCellFormats.TryGetValue(numberFormat, out var value))
			{
				return value;
			}
			CellFormat cellFormat = CreateCellFormat(numberFormat);
			value = CreateCellFormatId(cellFormat);
			defaultCellFormats.Add(numberFormat, value);
			return value;
		}

		/// <summary>
		/// Linear search; an index not in the cache, such as one made by calling CreateCellFormatId
		/// directly, yields default(ExcelNumberFormat).
		/// </summary>
		internal ExcelNumberFormat GetNumberFormat(uint cellFormatId)
		{
			return defaultCellFormats.FirstOrDefault(item => item.Value == cellFormatId).Key;
		}

		/// <summary>
		/// Returns Count before incrementing it, which is the zero-based position of the new entry:
		/// with Count 3 the new format gets index 3 and Count becomes 4.
		/// </summary>
		internal uint CreateCellFormatId(CellFormat cellFormat)
		{
			cellFormatList.Add(cellFormat);
			cellFormats.Append(cellFormat);
			uint count = cellFormats.Count;
			cellFormats.Count = count + 1;
			return count;
		}

		/// <summary>
		/// Falls back to the General formatter when the index is null, outside cellFormatList, or
		/// the lookup gives null.
		/// </summary>
		internal IExcelNumberFormatter GetNumberFormatterByStyleIndex(UInt32Value styleIndex)
		{
			if (styleIndex == null)
			{
				return DefaultNumberFormatters.GeneralFormatter;
			}
			uint value = styleIndex.Value;
			CellFormat cellFormat = ((value < cellFormatList.Count) ? cellFormatList[(int)value] : null);
			if (cellFormat == null)
			{
				return DefaultNumberFormatters.GeneralFormatter;
			}
			// Read without a null check, so each CellFormat here must carry a NumberFormatId;
			// CreateCellFormat always sets one.
			int numberFormatId = (int)cellFormat.NumberFormatId.Value;
			return ((numberFormatId < firstNumberFormatId) ? DefaultNumberFormatters.GetFormatter(numberFormatId) : GetNumberFormatterFromCache(numberFormatId)) ?? DefaultNumberFormatters.GeneralFormatter;
		}

		private IExcelNumberFormatter? GetNumberFormatterFromCache(int numberFormatId)
		{
			if (numberFormatterCache == null)
			{
				NumberingFormats numberingFormats = StyleSheet.NumberingFormats;
				if (numberingFormats == null)
				{
					return null;
				}
				// ToDictionary needs distinct ids; GetNumberFormatId takes each new id from
				// nextNumberFormatId.
				numberFormatterCache = numberingFormats.OfType<NumberingFormat>().ToDictionary((NumberingFormat format) => (int)format.NumberFormatId.Value, (NumberingFormat format) => (IExcelNumberFormatter)new ExcelNumberFormatter(format.FormatCode.Value, null));
			}
			numberFormatterCache.TryGetValue(numberFormatId, out var value);
			return value;
		}

		/// <summary>
		/// Returns the id of a NumberingFormat with the same code, or adds one with the next id,
		/// creating the NumberingFormats element on first use.
		/// </summary>
		private uint GetNumberFormatId(string? numberFormatString)
		{
			NumberingFormats numberingFormats = StyleSheet.NumberingFormats;
			if (numberingFormats == null)
			{
				numberingFormats = new NumberingFormats
				{
					Count = 0u
				};
				StyleSheet.NumberingFormats = numberingFormats;
			}
			if (!(numberingFormats.OfType<NumberingFormat>().FirstOrDefault((NumberingFormat format) => (string)format.FormatCode == numberFormatString) is NumberingFormat numberingFormat))
			{
				numberingFormat = new NumberingFormat
				{
					NumberFormatId = nextNumberFormatId++,
					FormatCode = numberFormatString
				};
				numberingFormats.Append(numberingFormat);
				uint count = numberingFormats.Count;
				numberingFormats.Count = count + 1;
				numberFormatterCache = null;
			}
			return numberingFormat.NumberFormatId;
		}

		/// <summary>
		/// The enum value is used directly as the number format id, and ApplyNumberFormat is set
		/// only when it is nonzero.
		/// </summary>
		private static CellFormat CreateCellFormat(ExcelNumberFormat numberFormat)
		{
			return new CellFormat
			{
				NumberFormatId = (uint)numberFormat,
				FontId = 0u,
				FillId = 0u,
				BorderId = 0u,
				FormatId = 0u,
				ApplyNumberFormat = (int)numberFormat > 0
			};
		}

		private static CellStyles CreateCellStyles()
		{
			OpenXmlElement[] elements = new CellStyle[1]
			{
				new CellStyle
				{
					Name = "Normal",
					FormatId = 0u,
					BuiltinId = 0u
				}
			};
			return new CellStyles(elements)
			{
				Count = 1u
			};
		}
	}
}
