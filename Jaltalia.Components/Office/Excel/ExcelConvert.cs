/*
 * Every conversion first strips Nullable<T>, so int? and int behave alike. Enums use converters
 * built by reflection and cached per enum type, while other types use per-type converters or
 * Convert.ChangeType. Column names and indexes are bijective base 26 with no zero digit, so
 * GetColumnName and GetColumnIndex are inverses.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Office.Excel.Internal;

namespace Jaltalia.Office.Excel;

/// <summary>
/// Conversions between .NET values and cell texts, and between zero-based row and column indexes
/// and A1 references ("C5" is row 4, column 2).
/// </summary>
internal static class ExcelConvert
{
    /// <summary>
    /// One converter per enum type, built on first use. The second cache holds the case-insensitive
    /// variants, so the two kinds never share an entry.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, IExcelConverter<object>> enumConverters = new();
    private static readonly ConcurrentDictionary<Type, IExcelConverter<object>> caseInsensitiveEnumConverters = new();

    /// <summary>
    /// Row 4, column 2 gives "C" + "5" = "C5".
    /// </summary>
    internal static string GetCellReference(int rowIndex, int columnIndex)
        => GetColumnName(columnIndex) + (rowIndex + 1).ToString(CultureInfo.InvariantCulture);

    internal static int GetColumnIndex(string cellReference)
    {
        // Leading letters are read as base 26 with A=1: "AB12" gives 1, then 1*26+2 = 28, stops at
        // '1', and returns 27. A reference without letters returns -1.
        int result = 0;
        foreach (char c in cellReference)
        {
            if (!char.IsLetter(c))
                break;
            result = result * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
        }

        return result - 1;
    }

    /// <summary>
    /// "AB12" parses "12" and returns 11. A reference without digits makes int.Parse throw
    /// FormatException.
    /// </summary>
    internal static int GetRowIndex(string cellReference)
        => int.Parse(new string(cellReference.SkipWhile(char.IsLetter).ToArray()), CultureInfo.InvariantCulture) - 1;

    internal static string GetFixedColumnReference(string sheetName, int columnIndex)
        => GetFixedColumnReference(sheetName, columnIndex, columnIndex);

    /// <summary>
    /// Columns 2 to 4 of sheet Data give 'Data'!$C:$E.
    /// </summary>
    internal static string GetFixedColumnReference(string sheetName, int firstColumnIndex, int lastColumnIndex)
        => $"{QuoteSheetName(sheetName)}!${GetColumnName(firstColumnIndex)}:${GetColumnName(lastColumnIndex)}";

    /// <summary>
    /// Rows 0 to 2 give 'Data'!$1:$3. Invariant formatting keeps digits free of culture separators.
    /// </summary>
    internal static string GetFixedRowReference(string sheetName, int firstRowIndex, int lastRowIndex)
        => FormattableString.Invariant($"{QuoteSheetName(sheetName)}!${firstRowIndex + 1}:${lastRowIndex + 1}");

    internal static string GetFixedRangeReference(string sheetName, int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex)
        => FormattableString.Invariant($"{QuoteSheetName(sheetName)}!${GetColumnName(firstColumnIndex)}${firstRowIndex + 1}:${GetColumnName(lastColumnIndex)}${lastRowIndex + 1}");

    /// <summary>
    /// Text values and enums go to the shared string table, numbers and dates are stored as numbers.
    /// </summary>
    internal static CellValues GetDataType<TValue>()
    {
        var type = GetValueType<TValue>();
        if (type == typeof(string) || type.IsEnum)
            return CellValues.SharedString;
        if (type == typeof(bool))
            return CellValues.Boolean;
        if (type == typeof(DateTime))
            return CellValues.Date;

        // SByte through Decimal covers every integer type plus Single, Double and Decimal. Char,
        // Guid and other types fall outside that range and become String.
        return Type.GetTypeCode(type) is >= TypeCode.SByte and <= TypeCode.Decimal ? CellValues.Number : CellValues.String;
    }

    /// <summary>
    /// Order matters. Decimal, DateTime and enums are all IFormattable, so they must be matched
    /// before the generic IFormattable case.
    /// </summary>
    internal static string? ToString<TValue>(TValue value)
        => value switch
        {
            null => null,
            bool boolean => BooleanConverter.Instance.ToString(boolean),
            DateTime dateTime => DateTimeConverter.Instance.ToString(dateTime),
            decimal number => DecimalConverter.Instance.ToString(number),
            Enum => GetEnumConverter(value.GetType()).ToString(value),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

    internal static TValue GetValue<TValue>(string value)
    {
        var type = GetValueType<TValue>();
        object? result = type.IsEnum ? GetEnumConverter(type).ToValue(value) : GetValueCore(type, value);
        // A null result, such as from an empty text, becomes default(TValue).
        return result is null ? default! : (TValue)result;
    }

    internal static TValue GetCaseInvariantEnumValue<TValue>(string value)
    {
        var result = GetConverter(caseInsensitiveEnumConverters, typeof(CaseInsensitiveEnumConverter<>), GetValueType<TValue>()).ToValue(value);
        return result is null ? default! : (TValue)result;
    }

    internal static bool IsValid<TValue>(string value)
    {
        var type = GetValueType<TValue>();
        if (type.IsEnum)
            return GetEnumConverter(type).IsValid(value);

        try
        {
            // Only format, overflow and cast failures count as invalid. Any other exception
            // propagates.
            GetValueCore(type, value);
            return true;
        }
        catch (Exception exception) when (exception is FormatException or OverflowException or InvalidCastException)
        {
            return false;
        }
    }

    internal static IExcelConverter<object> GetEnumConverter(Type enumType)
        => GetConverter(enumConverters, typeof(EnumConverter<>), Nullable.GetUnderlyingType(enumType) ?? enumType);

    private static object? GetValueCore(Type type, string value)
    {
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.String: return value;
            case TypeCode.Boolean: return BooleanConverter.Instance.ToValue(value);
            case TypeCode.DateTime: return DateTimeConverter.Instance.ToValue(value);
            case TypeCode.Int32: return Int32Converter.Instance.ToValue(value);
            case TypeCode.Int64: return Int64Converter.Instance.ToValue(value);
            case TypeCode.Decimal: return DecimalConverter.Instance.ToValue(value);
            case TypeCode.Double: return DoubleConverter.Instance.ToValue(value);
            // Types without a dedicated converter, such as Int16 or Single, use
            // Convert.ChangeType. Empty text yields null instead of throwing.
            default: return string.IsNullOrEmpty(value) ? null : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    private static IExcelConverter<object> GetConverter(ConcurrentDictionary<Type, IExcelConverter<object>> cache, Type converterDefinition, Type enumType)
        => cache.GetOrAdd(enumType, type => (IExcelConverter<object>)converterDefinition.MakeGenericType(type)
            .GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.GetValue(null));

    private static Type GetValueType<TValue>() => Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);

    private static string GetColumnName(int columnIndex)
    {
        var name = new StringBuilder();
        // Index 27 gives number 28: (28-1)%26 = 1 gives 'B', then (28-1)/26 = 1 gives 'A', so the
        // result is "AB". A negative index gives an empty string.
        for (int number = columnIndex + 1; number > 0; number = (number - 1) / 26)
            name.Insert(0, (char)('A' + (number - 1) % 26));

        return name.ToString();
    }

    /// <summary>
    /// Names are always quoted, and each single quote is doubled: Q1's becomes 'Q1''s'.
    /// </summary>
    private static string QuoteSheetName(string sheetName) => "'" + sheetName.Replace("'", "''") + "'";
}
