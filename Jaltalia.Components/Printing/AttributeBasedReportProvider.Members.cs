namespace Jaltalia.Printing;

public partial class AttributeBasedReportProvider
{
    /// <summary>
    /// The report types registered for exactly this printable type and layout.
    /// </summary>
    private IEnumerable<Type> GetMatchingReportsCore(string layout, Type printableType)
        => reportTypes.TryGetValue(printableType, out var layouts) && layouts.TryGetValue(layout, out var types)
            ? types.ToList()
            : Enumerable.Empty<Type>();
}
