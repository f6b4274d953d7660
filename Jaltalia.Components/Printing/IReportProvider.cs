/*
 * Creates a report for a printable object and layout; GetLayouts lists layout names per type.
 */
namespace Jaltalia.Printing
{
    using System.Collections.Generic;

    public interface IReportProvider
    {
        IJaltaliaReport GetReport(object printable, string layout);

        IEnumerable<string> GetLayouts(System.Type printableType);
    }
}
