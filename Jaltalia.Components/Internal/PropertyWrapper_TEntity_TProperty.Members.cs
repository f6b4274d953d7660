using System.Data;
using System.Globalization;
using System.Reflection;
using Jaltalia.Data.Interfaces;
using Jaltalia.Mapping;
using Jaltalia.Office.Excel;

namespace Jaltalia.Internal;

internal sealed partial class PropertyWrapper<TEntity, TProperty>
{
    /// <summary>
    /// Wraps the mapped property of TEntity for the column with the given index. Enums travel as their
    /// (localized) names, every other type as itself.
    /// </summary>
    internal PropertyWrapper(PropertyMapping mapping, int columnIndex, StringTrimOption trimOption, PropertyMappingOptions options)
    {
        var property = typeof(TEntity).GetProperty(mapping.PropertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
            ?? throw new ArgumentException(string.Format(ComponentErrors.MappingException, mapping.PropertyName, typeof(TEntity).Name), nameof(mapping));

        MemberName = mapping.PropertyName;
        DisplayName = mapping.DisplayName is { } displayName && displayName != mapping.PropertyName ? displayName : GetPropertyDisplayName(property);
        Options = options;
        Format = mapping.ColumnFormat;
        NumberFormatString = mapping.NumberFormatString;
        this.columnIndex = columnIndex;
        this.trimOption = trimOption;
        getValue = entity => (TProperty)property.GetValue(entity);
        setValue = (entity, value) => property.SetValue(entity, value);

        var type = typeof(TProperty);
        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
        if (underlyingType.IsEnum)
        {
            var enumConverter = ExcelConvert.GetEnumConverter(underlyingType);
            Func<string, TProperty> toEnum = options.HasFlag(PropertyMappingOptions.IgnoreCase)
                ? text => (TProperty)Enum.Parse(underlyingType, text, ignoreCase: true)
                : text => (TProperty)enumConverter.ToValue(text);
            getValueFromString = toEnum;
            getCellValue = cell => toEnum(cell.ToString());
            getColumnValue = (row, index) => GetStringEnumColumnValue(enumConverter, row, index);
            convertToColumnValue = value => enumConverter.ToString(value);
            ColumnType = typeof(string);
            return;
        }

        ColumnType = underlyingType;
        convertToColumnValue = value => value;
        getCellValue = options.HasFlag(PropertyMappingOptions.ImportDisplayText) && type == typeof(string)
            ? cell => (TProperty)(object)cell.GetDisplayText(CultureInfo.CurrentCulture)
            : cell => cell.GetValue<TProperty>();
        getValueFromString = underlyingType == typeof(DateTime)
            ? text => (TProperty)(object)GetExcelCompatibleDateTime(text)
            : text => (TProperty)Convert.ChangeType(text, underlyingType, CultureInfo.CurrentCulture);
        getColumnValue = underlyingType != type ? GetNullableColumnValue
            : type.IsValueType ? GetSimpleColumnValue
            : (row, index) => row.IsNull(index) ? default! : GetSimpleColumnValue(row, index);
    }

    public void Write(ExcelRowReader row, TEntity entity)
    {
        var cell = columnIndex < row.Cells.Count ? row.Cells[columnIndex] : ExcelCellReader.Empty;
        if (cell.IsEmpty)
        {
            EnsureValueNotRequired();
            return;
        }

        setValue(entity, Revise(ConvertText(cell.ToString(), _ => getCellValue(cell))));
    }

    public void Write(string[] row, TEntity entity)
    {
        var text = trimOption.Trim(columnIndex < row.Length ? row[columnIndex] : null);
        if (ReviseStringValue != null)
            text = ReviseStringValue(text);

        if (string.IsNullOrEmpty(text))
        {
            EnsureValueNotRequired();
            return;
        }

        setValue(entity, ConvertText(text, getValueFromString));
    }

    public void Write(TEntity entity, ExcelRowWriter row)
    {
        var value = getValue(entity);
        var cell = row[columnIndex];
        if (Options.HasFlag(PropertyMappingOptions.ExportAsFormula) && value is not null)
            cell.SetFormula(value as string ?? throw new InvalidOperationException(ComponentErrors.ExportAsFormulaRequiresString));
        else if (value is not null && ColumnType == typeof(string) && typeof(TProperty) != typeof(string))
            cell.SetValue((string)convertToColumnValue(value));
        else
            cell.SetValue(value);

        cellStyle ??= ExportHelper.CreateCellStyle(row, Format, NumberFormatString);
        if (cellStyle != ExcelCellStyle.Empty)
            cell.Style = cellStyle;
    }

    public override int GetHashCode() => MemberName.GetHashCode();

    private void EnsureValueNotRequired()
    {
        if (Options.HasFlag(PropertyMappingOptions.ForceNotNull))
            throw new InvalidOperationException(ComponentErrors.ExcelImportValueRequired + ": " + DisplayName);
    }

    /// <summary>
    /// Strings are trimmed as the import asks and passed through <see cref="ReviseStringValue"/>.
    /// </summary>
    private TProperty Revise(TProperty value)
    {
        if (value is not string text)
            return value;

        text = trimOption.Trim(text);
        return (TProperty)(object)(ReviseStringValue != null ? ReviseStringValue(text) : text)!;
    }

    private static TProperty ConvertText(string text, Func<string, TProperty> convert)
    {
        try
        {
            return convert(text);
        }
        catch (Exception exception) when (exception is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            throw new InvalidCastException(string.Format(ComponentErrors.ExcelImportInvalidCast, text, typeof(TProperty).Name), exception);
        }
    }
}
