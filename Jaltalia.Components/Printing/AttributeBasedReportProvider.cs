/*
 * Finds report classes by their ReportAttribute and creates one for an object to be printed.
 * Registering with the IJaltaliaReport inspector makes it pass implementing types to InspectTypes,
 * which files each one under its attribute's object type and layout in reportTypes. GetReport
 * normalizes the layout, collects candidate types, lets the overridable GetBestMatch pick one,
 * creates an instance and passes the result, which may be null, through the reviseReport hook.
 */
namespace Jaltalia.Printing
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using Jaltalia;
    using Jaltalia.Internal;
    using Jaltalia.Reflection;

    public partial class AttributeBasedReportProvider : IReportProvider, IInterfaceImplementationInspectionListener
    {
        /// <summary>
        /// Applied to every GetReport result, including null when nothing matched; the
        /// parameterless constructor supplies an identity function.
        /// </summary>
        private readonly Func<IJaltaliaReport?, IJaltaliaReport?> reviseReport;

        #region Standard process.
        public AttributeBasedReportProvider()
            : this(report => report)
        {
        }

        #endregion

        /// <summary>
        /// Maps a layout name to the report types registered for it; attributes without a layout
        /// are kept under the empty string.
        /// </summary>
        private sealed class LayoutDictionary : ConcurrentDictionary<string, ICollection<Type>>
        {
            #region Standard process.
            public LayoutDictionary()
            {
            }

            #endregion
        }

        /// <summary>
        /// Keyed by ReportAttribute.ObjectType exactly as declared, so GetLayouts finds nothing for
        /// a subtype or interface that was not itself named in an attribute.
        /// </summary>
        private readonly ConcurrentDictionary<Type, LayoutDictionary> reportTypes = new ConcurrentDictionary<Type, LayoutDictionary>();

        #region Standard process.
        public AttributeBasedReportProvider(Func<IJaltaliaReport?, IJaltaliaReport?> reviseReport)
        {
            this.reviseReport = reviseReport ?? throw new ArgumentNullException(nameof(reviseReport));
            // Registering here makes the inspector call InspectTypes with IJaltaliaReport
            // implementations, which fills reportTypes.
            InterfaceImplementationInspector<IJaltaliaReport>.Instance.RegisterListener(this);
        }

        #endregion
        #region IReportProvider Members

        public IJaltaliaReport? GetReport(object printable, string? layout)
        {
            _ = printable ?? throw new ArgumentNullException(nameof(printable));

            IJaltaliaReport? report = null;
            // Mapping null to the empty string matches how InspectTypes stores attributes that
            // have no layout.
            if (layout is null)
                layout = string.Empty;

            Type? bestMatch = null;

            List<Type> matchingReports = GetMatchingReports(printable, layout);
            if (matchingReports.Count > 0)
            {
                bestMatch = GetBestMatch(printable, layout!, matchingReports);
            }

            if (bestMatch is not null)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the chosen
                // type and throws MissingMethodException otherwise.
                report = (IJaltaliaReport?)Activator.CreateInstance(bestMatch);
            }

            return this.reviseReport(report);
        }

        #endregion
        #region Private process.

        private List<Type> GetMatchingReports(object printable, string layout)
        {
            List<Type> result = new List<Type>();
            result.Add(this.GetMatchingReportsCore(layout, printable.GetType()));

            List<Type> matchingReports = result;
            if (matchingReports.Count == 0)
            {
                Type[] printableInterfaces = printable.GetType().GetInterfaces();

                foreach (Type printableInterface in printableInterfaces)
                {
                    matchingReports.Add(this.GetMatchingReportsCore(layout, printableInterface));
                    if (matchingReports.Count > 0)
                        break;
                }
            }

            return matchingReports;
        }

        public IEnumerable<string> GetLayouts(Type printableType)
        {
            if (printableType is null)
                throw new ArgumentNullException(nameof(printableType));

            // The keys include the empty string when some report for this type was declared
            // without a layout.
            if (this.reportTypes.TryGetValue(printableType, out LayoutDictionary layouts))
            {
                return layouts.Keys;
            }

            return Enumerable.Empty<string>();
        }

        [SuppressMessage("Design", "CA1033:Interface methods should be callable by child types")]
        void IInterfaceImplementationInspectionListener.InspectTypes(IEnumerable<Type> types) => this.InspectTypes(types);

        private void InspectTypes(IEnumerable<Type> types)
        {
            foreach (Type reportType in types)
            {
                foreach (ReportAttribute attribute in reportType.GetCustomAttributes<ReportAttribute>(true))
                {
                    // Dictionaries and sets are created on first use; because ReportAttribute
                    // allows multiple uses, one report class can land under several object types
                    // or layouts.
                    LayoutDictionary layouts = this.reportTypes.GetOrAdd(attribute.ObjectType, _ => new LayoutDictionary());

                    string layout = attribute.Layout ?? string.Empty;
                    // The HashSet keeps a report type only once per key, even if the same type and
                    // layout pair is seen again.
                    layouts.GetOrAdd(layout, _ => new HashSet<Type>()).Add(reportType);
                }
            }
        }

        /// <summary>
        /// Subclasses override this to rank candidates using the printable object and layout; the
        /// default takes the first entry, so list order decides.
        /// </summary>
        protected virtual Type? GetBestMatch(object? printable, string layout, IList<Type> matchingReports)
        {
            return matchingReports.FirstOrDefault();
        }

        #endregion
    }
}
