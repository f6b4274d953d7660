/*
 * Collects form-monitoring records into a list that the monitor view binds through
 * mainBindingSource. At design time, or when extended monitoring is off, the binding source only
 * gets the record type, which gives it the columns but no rows. In runtime extended mode, the
 * binding sources are bound to live objects. An Application.Idle handler then moves queued records
 * from FormMonitor.RecordsToDisplay into the list. Dispose removes that handler and calls
 * FormMonitor.StopDisplay.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.Diagnostics.Internal;

namespace Jaltalia.Windows.Forms.Diagnostics
{
    /// <summary>
    /// Represents form monitor record browser view model.
    /// </summary>
    [ToolboxItem(false)]
    public sealed class FormMonitorViewModel : ViewModelBase
    {
        /// <summary>
        /// Live rows shown at runtime; this class only ever adds to it.
        /// </summary>
        private readonly BindingList<FormMonitoringRecord> records = new BindingList<FormMonitoringRecord>();
        private IContainer components;
        private ViewModelBindingSource viewModelBindingSource;
        private CommandProvider commandProvider;
        private ViewModelBindingSource queryRequestBindingSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormMonitorViewModel"/> class.
        /// </summary>
        public FormMonitorViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormMonitorViewModel"/> class.
        /// </summary>
        /// <param name="container">The container with which to associate this instance.</param>
        public FormMonitorViewModel(IContainer container)
        {
            container?.Add(this);
            InitializeComponent();
            // Binding to the type first gives the bindings a schema even when no live list is
            // attached.
            mainBindingSource.DataSource = typeof(FormMonitoringRecord);
            // Outside runtime extended mode this returns here, so the view stays empty and no Idle
            // handler is hooked.
            if (EnvironmentHelper.IsRuntimeMode && FormMonitor.IsExtended)
                InitializeBindingSources();
        }

        private void InitializeBindingSources()
        {
            viewModelBindingSource.DataSource = this;
            mainBindingSource.DataSource = records;
            // Draining on Idle adds to the BindingList from the message-loop thread between
            // message batches.
            Application.Idle += RetrieveRecords;
        }

        private void RetrieveRecords(object sender, System.EventArgs e)
        {
            // Loops until the queue is empty, so each idle pass shows everything queued since the
            // last pass.
            while (FormMonitor.RecordsToDisplay.TryDequeue(out var record))
                records.Add(record);
        }

        private void DoDispose()
        {
            // Application.Idle is static, so without this the handler would keep this instance
            // alive.
            Application.Idle -= RetrieveRecords;
            FormMonitor.StopDisplay();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ViewModelBase"/>  and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resource; <see langword="false"/> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Runs for both disposing values, even if no handler was hooked; removing an absent
            // handler does nothing.
            DoDispose();

            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        [ExcludeFromCodeCoverage]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.viewModelBindingSource = new Jaltalia.Windows.Forms.ViewModelBindingSource(this.components);
            this.commandProvider = new Jaltalia.Windows.Forms.Commands.CommandProvider(this.components);
            this.queryRequestBindingSource = new Jaltalia.Windows.Forms.ViewModelBindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.mainBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewModelBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.commandProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.queryRequestBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // mainBindingSource
            // 
            this.mainBindingSource.BusinessEntityType = typeof(FormMonitoringRecord);
            this.mainBindingSource.DataSource = typeof(FormMonitoringRecord);
            // 
            // viewModelBindingSource
            // 
            this.viewModelBindingSource.DataSource = typeof(Jaltalia.Windows.Forms.Diagnostics.FormMonitorViewModel);
            this.viewModelBindingSource.ViewModel = this;
            // 
            // commandProvider
            // 
            this.commandProvider.ViewModel = this;
            // 
            // queryRequestBindingSource
            // 
            this.queryRequestBindingSource.ViewModel = this;
            // 
            // ViewModel
            // 
            ((System.ComponentModel.ISupportInitialize)(this.mainBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewModelBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.commandProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.queryRequestBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
   }
}
