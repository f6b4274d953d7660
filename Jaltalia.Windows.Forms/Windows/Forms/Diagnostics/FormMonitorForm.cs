/*
 * Shows the records of a view model the form creates itself, in a read-only grid that fills the
 * window. The view model gets this form as its container control, and the grid is bound to the
 * view model's mainBindingSource. Disposing the form also disposes the view model.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Diagnostics
{
    /// <summary>
    /// Shows the form monitoring records of the <see cref="FormMonitorViewModel"/> in a grid; focus changes inside this
    /// window are not recorded.
    /// </summary>
    [ToolboxItem(false)]
    public sealed class FormMonitorForm : Form
    {
        private readonly FormMonitorViewModel viewModel = new FormMonitorViewModel();
        private readonly DataGridView recordsGrid = new DataGridView
        {
            Name = "recordsGrid",
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells,
        };

        public FormMonitorForm()
        {
            Name = nameof(FormMonitorForm);
            Text = nameof(FormMonitor);
            ClientSize = new System.Drawing.Size(900, 500);
            // Hands this form to the view model as its container control before the grid is bound
            // to the view model's data.
            viewModel.ContainerControl = this;
            recordsGrid.DataSource = viewModel.mainBindingSource;
            Controls.Add(recordsGrid);
        }

        protected override void Dispose(bool disposing)
        {
            // The form created the view model, so it also disposes it when the form itself is
            // disposed.
            if (disposing)
                viewModel.Dispose();
            base.Dispose(disposing);
        }
    }
}
