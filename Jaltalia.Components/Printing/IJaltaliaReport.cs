/*
 * Disposable report contract that joins setup members (copy count, printer name, bound entity,
 * parameters, watermark and a template customization) with output members (preview dialog, print
 * and export). WasPrinted is read-only, so only the implementation sets it.
 */
namespace Jaltalia.Printing
{
    using System;
    using System.Collections;
    using System.IO;

    /// <summary>
    /// report object that shall be used for printing.
    /// </summary>
    public interface IJaltaliaReport : IDisposable
    {
        int Copies { get; set; }

        string PrinterName { get; set; }

        bool WasPrinted { get; }

        void ApplyCustomization(IReportCustomization customization);

        void SetEntity(object entity);

        void SetParameters(ICollection parameters);

        void SetWatermark();

        void ShowPreviewDialog();

        void Print();

        /// <summary>
        /// Export writes to a file path or, in the next overload, to a stream; exportOptions is
        /// untyped.
        /// </summary>
        void Export(ReportExportFormat exportFormat, string filename, object exportOptions);

        void Export(ReportExportFormat exportFormat, Stream stream, object exportOptions);
    }
}
