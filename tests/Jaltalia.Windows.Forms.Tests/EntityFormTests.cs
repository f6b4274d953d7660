/*
 * UI tests of entity edit forms, commands, permissions and view models, run on mocked data access.
 * The constructor runs before every test and sets up the data access mocks, the framework
 * configuration, the form manager and the permission context. Dispose removes the mocks after each
 * test. Form work runs inside Ui.Run and only plain values are returned from it. Edits are then
 * checked through a new DataContext or through MockHelper.UpdateDataCalls. The mocks supply order
 * 1 named First and order 2 named Second.
 */
using System.Windows.Forms;
using Jaltalia.Data;
using Jaltalia.Locking;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.EntitySupport;
using Xunit;

namespace Jaltalia.Windows.Forms.Tests
{
    public sealed class EntityFormTests : IDisposable
    {
        public EntityFormTests()
        {
            MockHelper.InitializeDataAccessMocks<EntityFormTests>();
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
            FormManager.Initialize(new AttributeBasedFormProvider());
            Jaltalia.Security.PermissionContext.Initialize();
        }

        public void Dispose() => MockHelper.CleanupDataAccessMocks();

        [Fact]
        public void EditFormShowsTheEntityAndTheCommandSavesTheEditedName()
        {
            // The form is closed in finally even if a step throws, and only the shown text and the
            // entity type leave the UI call.
            var (shown, type) = Ui.Run(() =>
            {
                using var context = new DataContext();
                var form = (OrderEditForm)FormManager.Edit(context.Get<Order>(1L));
                try
                {
                    string text = form.NameEdit.Text;
                    form.NameEdit.EditValue = "Renamed";
                    // Save is executed directly; the stored name is read back below through a
                    // separate DataContext.
                    form.Save.ExecuteCommand();
                    return (text, form.ViewModel.RootEntity.GetType());
                }
                finally
                {
                    form.Close();
                }
            });

            Assert.Equal("First", shown);
            Assert.Equal(typeof(Order), type);
            using var reader = new DataContext();
            Assert.Equal("Renamed", reader.Get<Order>(1L).Name);
        }

        /// <summary>
        /// Opens order 2 in its edit form, runs act on it, always closes the form and returns act's
        /// result from Ui.Run. Callers revert their edits inside act unless the test means to save
        /// them.
        /// </summary>
        private static T WithEditForm<T>(Func<OrderEditForm, T> act) => Ui.Run(() =>
        {
            using var context = new DataContext();
            var form = (OrderEditForm)FormManager.Edit(context.Get<Order>(2L));
            try { return act(form); }
            finally { form.Close(); }
        });

        [Fact]
        public void CommitIsEnabledOnlyWithChanges()
        {
            var (before, after) = WithEditForm(form =>
            {
                // This is read before any edit. Save is then executed on the unchanged entity,
                // which must not cause an update call.
                bool unchanged = form.Save.IsEffectiveEnabled;
                form.Save.ExecuteCommand();
                form.NameEdit.EditValue = "Other";
                bool changed = form.Save.IsEffectiveEnabled;
                // Revert discards the edit, so the update count stays at zero.
                form.Revert.ExecuteCommand();
                return (unchanged, changed);
            });

            Assert.False(before);
            Assert.True(after);
            Assert.Equal(0, MockHelper.UpdateDataCalls);
        }

        private sealed class ReadyCommand : Commands.CommandBase
        {
            internal bool Ready;
            /// <summary>
            /// Readiness comes from a test field, so the test can flip it independently of Enabled.
            /// </summary>
            protected override bool IsTargetReady => Ready;
        }

        [Fact]
        public void TargetOfACommandThatTurnsDisabledIsDisabled()
        {
            var enabled = Ui.Run(() =>
            {
                using var button = new Button();
                using var command = new ReadyCommand();
                Commands.IJaltaliaCommand target = command;
                target.AddTarget(button);
                target.OnUpdate(false);
                command.Ready = true;
                // Enabled is switched off and on while the command is ready, then readiness is
                // withdrawn. The final update must disable the button even though Enabled is true.
                command.Enabled = false;
                command.Enabled = true;
                command.Ready = false;
                target.OnUpdate(false);
                return button.Enabled;
            });

            Assert.False(enabled);
        }

        private sealed class NoCreateProvider() : Security.Internal.PermissionProviderBase(new Security.Internal.PermissionProviderConfiguration(new Security.UserInformation(7, "ann", "Ann", "ann@example.test", null), [], []))
        {
            protected override bool HasEntityPermissionCore<TParameter>(Type entityType, Security.EntityPermission permission, out ICollection<string> allowedProperties, TParameter parameter)
            {
                allowedProperties = null;
                // Grants every entity permission except Create and leaves allowedProperties null.
                return permission != Security.EntityPermission.Create;
            }
        }

        [Fact]
        public void AddNewNeedsTheRightToCreate()
        {
            // Replaces the permission context set up by the constructor; the next test's
            // constructor initializes it again.
            Security.PermissionContext.Initialize(new Security.Internal.WinAppPermissionStorage(new NoCreateProvider()));
            var enabled = Ui.Run(() =>
            {
                using var source = new BindingSource { DataSource = new System.ComponentModel.BindingList<Order>() };
                using var command = new Commands.AddNewCommand { BindingSource = source };
                // With a binding source of orders and no right to create, the add command must be
                // disabled.
                return command.IsEffectiveEnabled;
            });

            Assert.False(enabled);
        }

        [Fact]
        public void RollbackBringsBackTheStoredValue()
        {
            var (shown, name) = WithEditForm(form =>
            {
                form.NameEdit.EditValue = "Other";
                form.Revert.ExecuteCommand();
                return (form.NameEdit.Text, form.ViewModel.RootEntity.Name);
            });

            // After revert, both the control text and the entity hold the stored name again.
            Assert.Equal(("Second", "Second"), (shown, name));
            Assert.Equal(0, MockHelper.UpdateDataCalls);
        }

        [Fact]
        public void EditFormsAreKnownByEntityType()
        {
            Assert.True(FormManager.HasEditForm(typeof(Order)));
            Assert.False(FormManager.HasEditForm(typeof(OrderData)));
            // An unknown type name yields false rather than an exception.
            Assert.False(FormManager.HasEditForm("No.Such.Entity"));
        }

        [Fact]
        public void ViewModelWithoutEntityRefusesItsRootEntity()
        {
            using var model = new OrderViewModel();

            Assert.False(model.HasRootEntity);
            // Without an entity the property throws instead of returning null.
            Assert.Throws<InvalidOperationException>(() => model.RootEntity);
        }

        private sealed class CancellingViewModel : ViewModelBase<Order>
        {
            public CancellationToken Start() => CreateNewCancellationTokenSource();
            public void Stop() => Cancel();
        }

        [Fact]
        public void CancelDoesNotReachTheOperationStartedAfterIt()
        {
            using var model = new CancellingViewModel();
            model.Start();
            int cancelled = 0;
            // Ten rounds of Stop followed by Start. After 20 ms the new token must still not be
            // cancelled, so a cancel may only reach the source that was current when it was
            // called.
            for (int i = 0; i < 10; i++)
            {
                model.Stop();
                var next = model.Start();
                Thread.Sleep(20);
                if (next.IsCancellationRequested)
                    cancelled++;
            }

            Assert.Equal(0, cancelled);
        }

        [Fact]
        public void ControlOfAMemberOffItsDefaultIsBoldOnceMapped()
        {
            var bold = WithEditForm(form =>
            {
                // The name control is bound through a BindingSourceProxy, and the added control is
                // bound through the same proxy to ShownName.
                var source = (BindingSourceProxy)form.NameEdit.DataBindings[0].DataSource;
                var shownName = new DevExpress.XtraEditors.TextEdit();
                form.Controls.Add(shownName);
                shownName.DataBindings.Add("EditValue", source, nameof(Order.ShownName), true);
                // The manipulator is created after the binding exists, and the ShownName control
                // is expected to be bold from then on.
                using var manipulator = new EffectiveMemberControlManipulator<Order>(form, source);
                return shownName.Font.Bold;
            });

            Assert.True(bold);
        }

        [Fact]
        public void ClearedNumberBecomesNull()
        {
            var (quantity, changed) = WithEditForm(form =>
            {
                // An empty text in the number field must set Quantity to null and count as a
                // change, which enables Save.
                form.QuantityEdit.EditValue = "";
                var result = (form.ViewModel.RootEntity.Quantity, form.Save.IsEffectiveEnabled);
                form.Revert.ExecuteCommand();
                return result;
            });

            Assert.Null(quantity);
            Assert.True(changed);
        }

        [Fact]
        public void TypedLookupTextBecomesTheReference()
        {
            WithEditForm(form =>
            {
                // Typing is simulated by calling the mask box's key handlers by name: all text is
                // selected, Three is entered key by key and Enter confirms it.
                form.QuantityLookup.Focus();
                form.QuantityLookup.SelectAll();
                foreach (char key in "Three")
                    form.QuantityLookup.MaskBox.TryInvoke("OnKeyPress", new KeyPressEventArgs(key));
                form.QuantityLookup.MaskBox.TryInvoke("OnKeyDown", new KeyEventArgs(Keys.Enter));
                // This edit is really saved, and order 2 is read back with Quantity 3.
                form.Save.ExecuteCommand();
                return 0;
            });

            using var reader = new DataContext();
            Assert.Equal(3L, reader.Get<Order>(2L).Quantity);
        }

        [Fact]
        public void EmptyRequiredFieldShowsItsErrorAtTheControl()
        {
            // Replaces the constructor's configuration with enableDataErrorInfo switched on, so
            // field errors are shown at the controls.
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5), enableDataErrorInfo: true);

            var error = WithEditForm(form =>
            {
                form.NameEdit.EditValue = "";
                // Reads the error shown at NameEdit of OrderEditForm after the required Name was
                // cleared.
                string text = Test.CodedUiHelper.GetControlError(nameof(OrderEditForm), nameof(form.NameEdit), true);
                form.Revert.ExecuteCommand();
                return text;
            });

            Assert.Equal("Mandatory field: Name.", error);
        }
    }
}
