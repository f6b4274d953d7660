using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.Mapping;
using Jaltalia.Office.Excel;

namespace Jaltalia.Internal;

public static partial class ExportHelper
{
    /// <summary>
    /// Wrappers for the writable mapped properties of TItem, one column each from <paramref name="firstColumnIndex"/> on.
    /// Where TItem marks properties with <see cref="ExcelImportAttribute"/> only those are taken (line number
    /// properties aside); otherwise, when asked, only data members.
    /// </summary>
    internal static IList<IPropertyWrapper<TItem>> CreateWrappers<TItem>(IEnumerable<PropertyMapping> propertyMappings, int firstColumnIndex, StringTrimOption trimOption, bool forceRequiredDataMembers)
    {
        var properties = typeof(TItem).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                                      .Where(property => property.CanWrite)
                                      .GroupBy(property => property.Name)
                                      .ToDictionary(group => group.Key, group => group.First());
        var isMarked = properties.Values.Any(property => property.IsDefined(typeof(ExcelImportAttribute), true));

        var mappings = propertyMappings.Where(mapping =>
        {
            if (!properties.TryGetValue(mapping.PropertyName, out var property))
                return false;
            if (isMarked)
                return property.GetCustomAttribute<ExcelImportAttribute>() is { IsLineNumber: false };
            return !forceRequiredDataMembers || property.IsDefined(typeof(DataMemberAttribute), true);
        });

        return mappings.Select((mapping, index) =>
        {
            var attribute = properties[mapping.PropertyName].GetCustomAttribute<ExcelImportAttribute>();
            var options = mapping.Options
                | (attribute?.IgnoreCase == true ? PropertyMappingOptions.IgnoreCase : PropertyMappingOptions.None)
                | (attribute?.AllowSpecialCharacters == true ? PropertyMappingOptions.AllowSpecialCharacters : PropertyMappingOptions.None);
            return (IPropertyWrapper<TItem>)Activator.CreateInstance(
                typeof(PropertyWrapper<,>).MakeGenericType(typeof(TItem), mapping.PropertyType),
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new object[] { mapping, firstColumnIndex + index, trimOption, options }, null);
        }).ToList();
    }

    /// <summary>
    /// Wrappers for the columns of the table, or for the mapped ones in mapping order.
    /// </summary>
    internal static IList<IPropertyWrapper<DataRow>> CreateDataTableWrappers(DataTable table, IEnumerable<PropertyMapping>? propertyMappings)
    {
        if (propertyMappings == null)
        {
            return table.Columns.Cast<DataColumn>()
                .Select(column => (IPropertyWrapper<DataRow>)Activator.CreateInstance(typeof(DataColumnWrapper<>).MakeGenericType(column.DataType), column, PropertyMappingOptions.None))
                .ToList();
        }

        return propertyMappings.Select((mapping, index) =>
        {
            var column = table.Columns[mapping.PropertyName] ?? throw new ArgumentException(string.Format(ComponentErrors.MappingException, mapping.PropertyName, table.TableName));
            return (IPropertyWrapper<DataRow>)Activator.CreateInstance(typeof(DataColumnWrapper<>).MakeGenericType(column.DataType),
                column, index, mapping.Options, mapping.ColumnFormat, mapping.NumberFormatString);
        }).ToList();
    }

    /// <summary>
    /// The file to export to: the given path for <see cref="FileExportOption.ExportOnly"/>, else a file of that
    /// name in the temporary folder, to be opened from there. A file left by an earlier export is
    /// replaced once no program holds it any more.
    /// </summary>
    internal static async Task<FileInfo> CreateExport(string filename, FileExportOption option)
    {
        var file = new FileInfo(option == FileExportOption.ExportOnly ? filename : Path.Combine(Path.GetTempPath(), Path.GetFileName(filename)));
        file.Directory?.Create();
        if (file.Exists)
        {
            await file.WaitForUnlockAsync().ConfigureAwait(false);
            file.Delete();
            file.Refresh();
        }

        return file;
    }

    /// <summary>
    /// The cell style for a column's number format; without one the cells keep the empty style.
    /// </summary>
    internal static ExcelCellStyle CreateCellStyle(ExcelRowWriter row, ExcelNumberFormat format, string? numberFormatString)
        => format == ExcelNumberFormat.Default
            ? ExcelCellStyle.Empty
            : new ExcelCellStyle(row.Sheet.FileWriter.StyleSheet.GetCellFormatId(format));
}
