/*
 * Tests JaltaliaReport through an order report bound to mocked data. The constructor sets up the
 * data-access mocks and the framework configuration; Dispose removes the mocks. The tests cover
 * printing, text export, applying and removing a layout customization, and refusing an entity when
 * the report has no model.
 */
using System.Text;
using Jaltalia.Data;
using Jaltalia.Locking;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework;
using Jaltalia.Printing;
using Xunit;

namespace Jaltalia.Windows.Forms.Tests
{
    public sealed class ReportTests : IDisposable
    {
        public ReportTests()
        {
            MockHelper.InitializeDataAccessMocks<ReportTests>();
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
        }

        public void Dispose() => MockHelper.CleanupDataAccessMocks();

        [Fact]
        public void PrintHandsTheDocumentOverUnderTheEntitysName()
        {
            var (document, error, wasPrinted) = Ui.Run(() =>
            {
                using var report = new OrderReport { Copies = 2 };
                // Loads order 2 from the mocked read-only data.
                report.SetEntity(DataContext.ReadOnly.Get<Order>(2L));
                // Without an installed printer (Mono without CUPS printers) the print itself fails.
                var error = Record.Exception(report.Print);
                // Document is read after the print attempt, so its value is recorded even when
                // printing failed.
                return (report.Document, error, report.WasPrinted);
            });

            // The document should carry the entity's name "Order 2" and the copy count 2 as a
            // short.
            Assert.Equal(("Order 2", (short)2), document);
            // WasPrinted must be true exactly when no exception occurred.
            Assert.Equal(error == null, wasPrinted);
            // InvalidPrinterException is the only failure allowed.
            Assert.True(error is null or System.Drawing.Printing.InvalidPrinterException, error?.ToString());
        }

        [Fact]
        public void ExportWritesTheBoundValuesOfTheEntity()
        {
            using var report = new OrderReport();
            report.SetEntity(DataContext.ReadOnly.Get<Order>(1L));
            using var stream = new MemoryStream();

            // No export options are passed (null).
            report.Export(ReportExportFormat.Txt, stream, null);

            // Removes a leading U+FEFF byte-order mark before comparing the text.
            Assert.Equal("Order First", Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
        }

        private sealed class LayoutCustomization : IReportCustomization
        {
            private readonly byte[] layout;
            public LayoutCustomization(byte[] layout) => this.layout = layout;
            /// <summary>
            /// Each call returns a new stream over the same bytes.
            /// </summary>
            public Stream CreateDataStream() => new MemoryStream(layout);
        }

        [Fact]
        public void CustomizationCanBeTakenBackAgain()
        {
            using var report = new OrderReport();
            using var layout = new MemoryStream();
            report.SaveLayout(layout);
            // Reapplies the layout that was just saved, so the customization matches the report.
            report.ApplyCustomization(new LayoutCustomization(layout.ToArray()));

            // Passing null removes the customization without throwing.
            Assert.Null(Record.Exception(() => report.ApplyCustomization(null)));
        }

        [Fact]
        public void ReportWithoutAModelCannotTakeAnEntity()
        {
            using var report = new JaltaliaReport();

            // Without a model, the report rejects any entity with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => report.SetEntity(new object()));
        }
    }
}
