/*
 * Defines an order entity on top of a persisted data class, with an edit form and a report over
 * it. The entity stores nothing itself: each property reads and writes OrderData through a static
 * member info. The form and the report each hold their own OrderViewModel and reach the entity
 * only through its root binding source. In the form, controls bind through a BindingSourceProxy,
 * and commit and rollback commands are attached to the same view model.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.Controls;
using Jaltalia.Windows.Forms.EntitySupport;

namespace Jaltalia.Windows.Forms.Tests
{
    /// <summary>
    /// The attribute passes three names to the persistence framework; the public fields below carry
    /// the stored values.
    /// </summary>
    [Persistence("TestDb", "dbo", "Orders")]
    public sealed class OrderData
    {
        public long? Id;
        public string Name;
        public long? Quantity;
    }

    public sealed class Order : BusinessEntity<Order, OrderData>, IAggregateRoot
    {
        /// <summary>
        /// Each member info pairs a property name, a second name, and a getter and setter on
        /// OrderData; the entity's GetValue and SetValue go through these.
        /// </summary>
        public static readonly Properties<OrderData>.LongMemberInfo IdInfo = new("Id", "ID", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<OrderData>.StringMemberInfo NameInfo = new("Name", "NAME", data => data.Name, (data, value) => data.Name = value);

        /// <summary>
        /// Built from NameInfo, so the shown name depends on Name; the lambda ignores its argument
        /// and always yields the same fallback text.
        /// </summary>
        public static readonly EntityMemberInfo<string> ShownNameInfo = Jaltalia.PersistenceFramework.Internal.ReferenceHelper.CreateClassMemberInfo<Order, OrderData, string, string>("ShownName", _ => "Unnamed", NameInfo);
        /// <summary>
        /// Uses the nullable variant, so Quantity may stay null, while Id is exposed as a plain
        /// long.
        /// </summary>
        public static readonly Properties<OrderData>.NullableLongMemberInfo QuantityInfo = new("Quantity", "QTY", data => data.Quantity, (data, value) => data.Quantity = value);

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }

        public long? Quantity { get => GetValue(QuantityInfo); set => SetValue(QuantityInfo, value); }

        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }

        /// <summary>The name, or "Unnamed" while none is set.</summary>
        public string ShownName { get => GetValue(ShownNameInfo); set => SetValue(ShownNameInfo, value); }
    }

    public sealed class OrderViewModel : ViewModelBase<Order> { }

    /// <summary>The edit form of an order: the name in a text box, the quantity also picked by its text in a lookup, saved by a commit command.</summary>
    [Form(typeof(Order))]
    public sealed class OrderEditForm : JaltaliaEditForm
    {
        private readonly OrderViewModel mainViewModel;
        private readonly System.ComponentModel.Container components = new();
        internal readonly TextEdit NameEdit = new();
        internal readonly TextEdit QuantityEdit = new();
        internal readonly SelectorLookupEdit QuantityLookup = new();
        internal readonly DataContextCommitCommand Save = new();
        internal readonly DataContextRollbackCommand Revert = new();

        public OrderEditForm()
        {
            // The view model is tied to the form first, because the proxy and the command provider
            // below both point at it.
            mainViewModel = new OrderViewModel { ContainerControl = this };
            Controls.Add(NameEdit);
            Controls.Add(QuantityEdit);
            Controls.Add(QuantityLookup);
            // ValueMember "Id" makes the lookup's EditValue a long; choosing "Five" writes 5 to
            // Quantity, and the list shows the Text column.
            QuantityLookup.Properties.DataSource = new[] { new { Id = 3L, Text = "Three" }, new { Id = 5L, Text = "Five" } };
            QuantityLookup.Properties.ValueMember = "Id";
            QuantityLookup.Properties.DisplayMember = "Text";
            QuantityLookup.Properties.Columns.Add(new LookUpColumnInfo("Text"));
            var source = new BindingSourceProxy(components);
            // The proxy's setup and bindings are made between BeginInit and EndInit.
            source.BeginInit();
            ((IViewModel)mainViewModel).RootBindingSource.DataSource = typeof(Order);
            source.ContainerControl = this;
            source.ViewModel = mainViewModel;
            // The proxy reaches the view model's binding source through this name.
            source.ViewModelBindingSourceName = "mainBindingSource";
            // Formatting is on and updates happen on each property change, so every keystroke
            // writes through to the entity.
            NameEdit.DataBindings.Add(nameof(TextEdit.EditValue), source, nameof(Order.Name), true, DataSourceUpdateMode.OnPropertyChanged);
            QuantityEdit.DataBindings.Add(nameof(TextEdit.EditValue), source, nameof(Order.Quantity), true, DataSourceUpdateMode.OnPropertyChanged);
            // QuantityEdit and QuantityLookup bind the same property, so a value set in one
            // appears in the other.
            QuantityLookup.DataBindings.Add(nameof(TextEdit.EditValue), source, nameof(Order.Quantity), true, DataSourceUpdateMode.OnPropertyChanged);
            source.EndInit();
            // Save and Revert act on the view model they are added under.
            var commands = new CommandProvider { ViewModel = mainViewModel };
            commands.Commands.Add(Save);
            commands.Commands.Add(Revert);
        }

        internal OrderViewModel ViewModel => mainViewModel;
    }
}

namespace Jaltalia.Windows.Forms.Tests
{
    using System.Drawing.Printing;
    using DevExpress.XtraReports.UI;
    using Jaltalia.Printing;

    /// <summary>A report of an order: its name on a line.</summary>
    public sealed class OrderReport : JaltaliaReport
    {
        private readonly OrderViewModel model = new();

        public OrderReport()
        {
            // The report reads rows from the view model's root binding source, not from the entity
            // directly.
            DataSource = ((IViewModel)model).RootBindingSource;
            var name = new XRControl { Name = "name" };
            // The binding has no data source of its own, and the format wraps the value, so a name
            // "A" prints as "Order A".
            name.DataBindings.Add("Text", null, nameof(Order.Name), "Order {0}");
            Controls.Add(name);
        }

        protected override ViewModelBase ReportModel => model;

        /// <summary>Name and copies of the document handed to the printer.</summary>
        internal (string Name, short Copies) Document { get; private set; }

        /// <summary>
        /// Called when printing starts; it records the name and copy count so they can be read back
        /// through Document.
        /// </summary>
        protected override void OnStartPrint(PrintDocument document) => Document = (document.DocumentName, document.PrinterSettings.Copies);
    }
}
