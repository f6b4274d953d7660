using System.Collections;

namespace Jaltalia.Printing;

public static partial class ReportManager
{
    private static IReportProvider ReportProvider
        => reportProvider ?? throw new InvalidOperationException(string.Format(ComponentErrors.InterfaceImplementationNotFound, typeof(IReportProvider).Name));

    /// <summary>
    /// Shows the report in a preview or prints it; a printed report is archived when an archive provider
    /// is set. Returns whether it was printed.
    /// </summary>
    private static bool DoPrint(object printable, string? layout, ICollection? parameters, int copies, string? printerName, bool showPreview)
    {
        using IJaltaliaReport report = PrepareReport(printable, layout, parameters);
        if (copies > 0)
            report.Copies = copies;
        if (printerName != null)
            report.PrinterName = printerName;

        if (showPreview)
            report.ShowPreviewDialog();
        else
            report.Print();

        if (report.WasPrinted)
        {
            log.InfoFormat("DoPrint({0}, {1}) - printed", printable.GetType().Name, layout);
            archiveProvider?.Archive(printable, report);
        }

        return report.WasPrinted;
    }

    /// <summary>
    /// The report for the printable and layout, customized and filled with the printable and the parameters.
    /// </summary>
    private static IJaltaliaReport PrepareReport(object printable, string? layout, ICollection? parameters)
    {
        if (printable == null)
            throw new ArgumentNullException(nameof(printable));

        var report = ReportProvider.GetReport(printable, layout ?? string.Empty)
            ?? throw new InvalidOperationException(string.Format(ComponentErrors.InterfaceImplementationForItemNotFound, printable.GetType().Name, typeof(IJaltaliaReport).Name));

        var customization = customizationProvider?.GetCustomization(report, layout ?? string.Empty);
        if (customization != null)
            report.ApplyCustomization(customization);

        report.SetEntity(printable);
        if (parameters != null)
            report.SetParameters(parameters);

        return report;
    }
}
