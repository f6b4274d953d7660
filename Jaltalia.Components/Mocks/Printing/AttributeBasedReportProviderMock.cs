using Jaltalia.Printing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Mocks.Printing
{
    /// <summary>
    /// Mock for the <see cref="AttributeBasedReportProvider"/>.
    /// </summary>
    [SuppressMessage("Style", "KR1012:Classes should be sealed.", Justification = "Wanted design.")]
    public class AttributeBasedReportProviderMock : AttributeBasedReportProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeBasedReportProviderMock"/> class.
        /// </summary>
        public AttributeBasedReportProviderMock()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeBasedReportProviderMock"/> class.
        /// </summary>
        /// <param name="reviseReport">Optional delegate that is invoked to let the Reports revised after it is instantiated (e.g., to set specific layout).</param>
        public AttributeBasedReportProviderMock(Func<IJaltaliaReport, IJaltaliaReport> reviseReport) : base(reviseReport)
        {
        }

        /// <summary>
        /// Gets the best matching <see cref="Type"/> in the <paramref name="matchingReports"/> list.
        /// </summary>
        /// <param name="printable">The object to print.</param>
        /// <param name="layout">The layout to create.</param>
        /// <param name="matchingReports">The potential matches.</param>
        protected override Type? GetBestMatch(object printable, string layout, IList<Type> matchingReports)
        {
            // OrderBy is stable. Mock reports come first in their original order, followed by the
            // rest; [RealA, MockB, MockC] becomes [MockB, MockC, RealA].
            IList<Type> orderedReports = matchingReports.OrderBy(type => typeof(ReportMockBase).IsAssignableFrom(type) ? 0 : 1).ToArray();

            // This returns null when there are no matching reports.
            return orderedReports.FirstOrDefault();
        }
    }
}
