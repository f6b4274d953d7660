/*
 * Defines the edit form of a customer. Its two text editors are bound, through a
 * BindingSourceProxy tied to a CustomerViewModel, to the Name and City of the view model's root
 * entity. Its Save and Revert buttons are targets of a commit command and a rollback command held
 * by a CommandProvider on the same view model. Both the proxy and the provider are set up between
 * BeginInit and EndInit. A third button loads customer 99 in a new context inside its click
 * handler, so any error from that load leaves the handler.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.EntitySupport;

namespace Jaltalia.Examples
{
    public sealed class CustomerViewModel : ViewModelBase<Customer> { }

    /// <summary>The edit form of a customer: name and city bound through the view model, saved and reverted by commands.</summary>
    [Form(typeof(Customer))]
    public sealed class CustomerEditForm : JaltaliaEditForm
    {
        /// <summary>
        /// Program reads and drives these internal controls in its automated run.
        /// </summary>
        internal readonly TextEdit NameEdit = new() { Location = new Point(80, 12), Width = 256 };
        internal readonly TextEdit CityEdit = new() { Location = new Point(80, 42), Width = 256 };
        internal readonly SimpleButton SaveButton = new() { Location = new Point(12, 80), Width = 100 };
        internal readonly SimpleButton RevertButton = new() { Location = new Point(118, 80), Width = 100 };
        internal readonly SimpleButton ErrorButton = new() { Text = "Open customer 99", Location = new Point(224, 80), Width = 112 };
        private readonly CustomerViewModel mainViewModel;

        public CustomerEditForm()
        {
            Text = "Customer";
            ClientSize = new Size(348, 116);
            // The view model is tied to this form before the binding proxy and the command
            // provider receive it.
            mainViewModel = new CustomerViewModel { ContainerControl = this };
            Controls.AddRange(new Control[] { new Label { Text = "Name", Location = new Point(12, 15), AutoSize = true }, NameEdit,
                new Label { Text = "City", Location = new Point(12, 45), AutoSize = true }, CityEdit, SaveButton, RevertButton, ErrorButton });
            var source = new BindingSourceProxy();
            source.BeginInit();
            ((IViewModel)mainViewModel).RootBindingSource.DataSource = typeof(Customer);
            source.ContainerControl = this;
            source.ViewModel = mainViewModel;
            // The proxy is linked to the view model by this binding source name.
            source.ViewModelBindingSourceName = "mainBindingSource";
            // The true argument turns formatting on. OnPropertyChanged writes each change of
            // EditValue back to the entity at once rather than on validation, so the commit
            // command sees the change without focus leaving the editor.
            NameEdit.DataBindings.Add(nameof(TextEdit.EditValue), source, nameof(Customer.Name), true, DataSourceUpdateMode.OnPropertyChanged);
            CityEdit.DataBindings.Add(nameof(TextEdit.EditValue), source, nameof(Customer.City), true, DataSourceUpdateMode.OnPropertyChanged);
            // EndInit comes only after the view model, the container and both bindings are in
            // place on the proxy.
            source.EndInit();
            var save = new DataContextCommitCommand();
            var revert = new DataContextRollbackCommand();
            var commands = new CommandProvider();
            commands.BeginInit();
            commands.ViewModel = mainViewModel;
            commands.Commands.Add(save);
            commands.Commands.Add(revert);
            ((IJaltaliaCommand)save).AddTarget(SaveButton);
            ((IJaltaliaCommand)revert).AddTarget(RevertButton);
            // The commands and their button targets are all added before EndInit completes the
            // provider's setup.
            commands.EndInit();
            // An error that reaches the message loop opens the framework's exception dialog.
            ErrorButton.Click += (_, _) => { using var context = new DataContext(); context.Get<Customer>(99L); };
        }

        /// <summary>
        /// This is the customer held as the view model's root entity. The form is opened for a
        /// Customer through its Form attribute.
        /// </summary>
        internal Customer Customer => mainViewModel.RootEntity;
    }
}
