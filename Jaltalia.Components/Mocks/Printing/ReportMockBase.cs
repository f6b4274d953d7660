using Jaltalia.Printing;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Mocks.Printing
{
    /// <summary>
    /// Provides a mock for printing.
    /// </summary>
    [SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Difficult in mocks.")]
    public abstract class ReportMockBase : IJaltaliaReport
    {
        #region Instances

        #region (De)Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportMockBase"/> class.
        /// </summary>
        protected ReportMockBase()
        {
            // Every instance is queued when it is constructed, before any derived constructor body
            // runs, including instances that are never printed. They stay referenced until Reset
            // is called.
            Reports.Enqueue(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the printer name.
        /// </summary>
        public string PrinterName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Copies that were printed.
        /// </summary>
        public int Copies { get; set; }

        /// <summary>
        /// Gets or sets whether this instance was printed.
        /// </summary>
        public bool WasPrinted { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the <see cref="IReportCustomization"/>.
        /// </summary>
        public void ApplyCustomization(IReportCustomization customization)
        {
        }

        /// <summary>
        /// Sets the entity for the report, because it is (or not) used in parameter binding.
        /// </summary>
        /// <param name="entity">Entity that represents the current data.</param>
        public void SetEntity(object entity)
        {
        }

        /// <summary>
        /// Sets the parameter list for the report.
        /// </summary>
        /// <param name="parameters">Collection of additional Parameters that are passed to the Report in a CommaSeparatedString.</param>
        public void SetParameters(ICollection parameters)
        {
            // A null collection counts as zero parameters.
            ParameterCount = parameters != null ? parameters.Count : 0;
        }

        /// <summary>
        /// Sets the watermark in the report if it is known in the report.
        /// </summary>
        public void SetWatermark()
        {
        }

        /// <summary>
        /// Shows the print preview.
        /// </summary>
        public void ShowPreviewDialog()
        {
            // A preview also sets WasPrinted; only PrintResult tells a preview from a print.
            WasPrinted = true;
            PrintResult = PrintResult.WasPreviewed;
        }

        /// <summary>
        /// Prints the report.
        /// </summary>
        public void Print()
        {
            WasPrinted = true;
            PrintResult = PrintResult.WasPrinted;
        }

        /// <summary>
        /// Exports the report to a file.
        /// </summary>
        /// <param name="exportFormat">The export format.</param>
        /// <param name="filename">The file to create.</param>
        /// <param name="exportOptions">The export options.</param>
        public void Export(ReportExportFormat exportFormat, string filename, object? exportOptions)
        {
        }

        /// <summary>
        /// Exports the report to a stream.
        /// </summary>
        /// <param name="exportFormat">The export format.</param>
        /// <param name="stream">The stream to create.</param>
        /// <param name="exportOptions">The export options.</param>
        public void Export(ReportExportFormat exportFormat, System.IO.Stream stream, object? exportOptions)
        {
        }

        /// <summary>
        /// Disposes this report mock.
        /// </summary>
        public void Dispose()
        {
            // Disposing does not remove the report from Reports, so LastReport can still return
            // it.
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion

        #region Statics

        #region Properties

        /// <summary>
        /// Gets the last report object that was instantiated.
        /// </summary>
        public static ReportMockBase? LastReport => Reports.ToArray().LastOrDefault();

        /// <summary>
        /// Gets the last <see cref="Mocks.Printing.PrintResult"/>.
        /// </summary>
        public PrintResult PrintResult { get; private set; }

        /// <summary>
        /// Gets the last parameter count.
        /// </summary>
        public int ParameterCount { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Resets the statistics.
        /// </summary>
        public static void Reset()
        {
            // ConcurrentQueue has no Clear method on .NET Framework, so the queue is emptied by
            // dequeuing until nothing is left.
            while (Reports.TryDequeue(out _))
            {
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets all <see cref="ReportMockBase"/> objects that have been instantiated since the last cleanup.
        /// </summary>
        public static ConcurrentQueue<ReportMockBase> Reports { get; } = new ConcurrentQueue<ReportMockBase>();

        #endregion

        #endregion
    }
}
