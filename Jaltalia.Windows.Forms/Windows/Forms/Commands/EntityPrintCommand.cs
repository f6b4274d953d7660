/*
 * Prints the current item of the binding source, or exports it to a PDF file when the internal
 * PdfFilename is set. Layout, parameters and printer settings come from EntityPrintCommandBase.
 */
using System.ComponentModel;
using Jaltalia.Printing;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> zum Erzeugen neuer <see cref="PersistenceFramework.IBusinessEntity"/>s
    /// </summary>
    [ToolboxItem(false)]
    public sealed class EntityPrintCommand : EntityPrintCommandBase
    {
        #region Protected Overrides

        /// <inheritdoc/>
        protected override void OnExecute(ExecuteEventArgs e)
        {
            // This is filled before the base handler runs. It is null when Current is not a
            // business entity.
            e.GuiEditable = BusinessEntity;
            base.OnExecute(e);

            // Copies, PrinterName and ShowPreview apply only to the print path. The PDF export
            // ignores them.
            if (PdfFilename.IsNullOrEmpty())
            {
                ReportManager.Print(BindingSourceChecked.Current, Layout, Parameters, Copies, PrinterName, ShowPreview);
            }
            else
            {
                ReportManager.Export(BindingSourceChecked.Current, ReportExportFormat.Pdf, PdfFilename, null, Layout, Parameters);
            }
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// When null or empty, the command prints instead of exporting.
        /// </summary>
        internal string PdfFilename { get; set; }

        #endregion
    }
}
