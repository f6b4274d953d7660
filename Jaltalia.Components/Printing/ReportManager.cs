/*
 * Process-wide entry point for previewing, printing, exporting and listing report layouts.
 * Initialize stores the providers in static fields and has to run before the other members use
 * them. Every Preview and Print overload forwards to DoPrint and fills the arguments it does not
 * take with null, 0 or a fixed preview flag. The Export overloads prepare a report, export it and
 * dispose it.
 */
namespace Jaltalia.Printing
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    using Jaltalia.Diagnostics;

    public static partial class ReportManager
    {
        /// <summary>
        /// These three fields are shared by every caller in the process and are replaced together
        /// by each Initialize call.
        /// </summary>
        private static IReportProvider? reportProvider;
        private static IReportArchiveProvider? archiveProvider;
        private static IReportCustomizationProvider? customizationProvider;

        private static readonly JaltaliaLog log = new JaltaliaLog(typeof(ReportManager));

        /// <summary>
        /// Only the report provider is required; calling Initialize again with the optional
        /// providers omitted sets them back to null.
        /// </summary>
        public static void Initialize(IReportProvider reportProvider, IReportArchiveProvider? archiveProvider = null, IReportCustomizationProvider? customizationProvider = null)
        {
            ReportManager.reportProvider = reportProvider ?? throw new ArgumentNullException(nameof(reportProvider));
            ReportManager.archiveProvider = archiveProvider;
            ReportManager.customizationProvider = customizationProvider;
        }

        /// <summary>
        /// Preview overloads pass true as the last DoPrint argument, with copies 0 and no printer
        /// name.
        /// </summary>
        public static bool Preview(object printable)
        {
            return DoPrint(printable, null, null, 0, null, true);
        }
        public static bool Preview(object printable, ICollection? parameters)
        {
            return DoPrint(printable, null, parameters, 0, null, true);
        }
        public static bool Preview(object printable, string layout)
        {
            return DoPrint(printable, layout, null, 0, null, true);
        }
        public static bool Preview(object printable, string? layout, ICollection? parameters)
        {
            return DoPrint(printable, layout, parameters, 0, null, true);
        }

        /// <summary>
        /// Print overloads pass false as the last argument, so they skip the preview unless the
        /// caller uses one of the overloads that take showPreview.
        /// </summary>
        public static bool Print(object printable)
        {
            return DoPrint(printable, null, null, 0, null, false);
        }
        public static bool Print(object printable, string? layout)
        {
            return DoPrint(printable, layout, null, 0, null, false);
        }
        public static bool Print(object printable, ICollection? parameters)
        {
            return DoPrint(printable, null, parameters, 0, null, false);
        }

        /// <summary>
        /// The copies value goes to DoPrint as given; overloads without it pass 0.
        /// </summary>
        public static bool Print(object printable, int copies)
        {
            return DoPrint(printable, null, null, copies, null, false);
        }

        public static bool Print(object printable, string? layout, ICollection? parameters)
        {
            return DoPrint(printable, layout, parameters, 0, null, false);
        }
        public static bool Print(object printable, ICollection? parameters, int copies)
        {
            return DoPrint(printable, null, parameters, copies, null, false);
        }
        public static bool Print(object printable, string? layout, int copies)
        {
            return DoPrint(printable, layout, null, copies, null, false);
        }

        public static bool Print(object printable, int copies, string? printerName)
        {
            return DoPrint(printable, null, null, copies, printerName, false);
        }
        public static bool Print(object printable, string? layout, ICollection? parameters, int copies)
        {
            return DoPrint(printable, layout, parameters, copies, null, false);
        }
        public static bool Print(object printable, ICollection? parameters, int copies, string? printerName)
        {
            return DoPrint(printable, null, parameters, copies, printerName, false);
        }
        public static bool Print(object printable, string layout, int copies, string? printerName)
        {
            return DoPrint(printable, layout, null, copies, printerName, false);
        }
        public static bool Print(object printable, string? layout, ICollection? parameters, int copies, string? printerName)
        {
            return DoPrint(printable, layout, parameters, copies, printerName, false);
        }

        /// <summary>
        /// Of all the overloads, only these two take the preview flag from the caller.
        /// </summary>
        public static bool Print(object printable, string layout, int copies, string printerName, bool showPreview)
        {
            return DoPrint(printable, layout, null, copies, printerName, showPreview);
        }
        public static bool Print(object printable, string? layout, ICollection? parameters, int copies, string printerName, bool showPreview)
        {
            return DoPrint(printable, layout, parameters, copies, printerName, showPreview);
        }

        public static void Export(object printable, ReportExportFormat exportFormat, string filename, object? exportOptions = null, string? layout = null, ICollection? parameters = null)
        {
            // The using block disposes the prepared report even when Export throws.
            using (IJaltaliaReport report = PrepareReport(printable, layout, parameters))
            {
                report.Export(exportFormat, filename, exportOptions);
            }
        }

        /// <summary>
        /// Works like the file overload but writes to the caller's stream; the report is disposed
        /// afterwards, and this method does nothing with the stream beyond passing it on.
        /// </summary>
        public static void Export(object printable, ReportExportFormat exportFormat, Stream stream, object? exportOptions = null, string? layout = null, ICollection? parameters = null)
        {
            using (IJaltaliaReport report = PrepareReport(printable, layout, parameters))
            {
                report.Export(exportFormat, stream, exportOptions);
            }
        }

        /// <summary>
        /// Answers from the configured report provider, so the result depends on which types that
        /// provider has registered.
        /// </summary>
        public static IEnumerable<string> GetLayouts(Type printableType)
        {
            return ReportProvider.GetLayouts(printableType);
        }
    }
}
