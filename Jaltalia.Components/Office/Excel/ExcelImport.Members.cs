using Jaltalia.Internal;
using Jaltalia.Mapping;

namespace Jaltalia.Office.Excel;

public sealed partial class ExcelImport
{
    /// <summary>
    /// Points each wrapper at the column whose header is its display name; a wrapper without such a
    /// column is left out, unless its column is required.
    /// </summary>
    private static IList<IPropertyWrapper<TItem>> SortWrappers<TItem>(IList<IPropertyWrapper<TItem>> wrappers, IList<string> headerLineTexts)
    {
        var result = new List<IPropertyWrapper<TItem>>();
        var missing = new List<string>();
        foreach (var wrapper in wrappers)
        {
            var columnIndex = headerLineTexts.IndexOf(wrapper.DisplayName);
            if (columnIndex < 0)
                columnIndex = headerLineTexts.IndexOf(wrapper.MemberName);

            if (columnIndex >= 0)
                result.Add(wrapper.Clone(columnIndex));
            else if (wrapper.Options.HasFlag(PropertyMappingOptions.IsColumnRequired))
                missing.Add(wrapper.DisplayName);
        }

        if (missing.Count > 0)
            throw new InvalidOperationException(ComponentErrors.ColumnsNotFound + " " + string.Join(", ", missing));

        return result;
    }

    /// <summary>
    /// The trimmed texts of the header line, from the sheet or from the tab separated text.
    /// </summary>
    private IList<string> GetHeaderLineTexts(int headerLineIndex)
    {
        IEnumerable<string> texts = parameters.ImportSource == ExcelImportSource.Text
            ? parameters.TextRows?.Skip(headerLineIndex).FirstOrDefault()?.Split('\t') ?? Array.Empty<string>()
            : parameters.SheetReader!.Rows.Skip(headerLineIndex).FirstOrDefault()?.Cells.Select(cell => cell.ToString()) ?? Array.Empty<string>();

        return texts.Select(text => text?.Trim() ?? string.Empty).ToList();
    }
}
