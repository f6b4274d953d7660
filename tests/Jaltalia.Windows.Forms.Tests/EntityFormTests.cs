using System.Windows.Forms;
using Jaltalia.Data;
using Jaltalia.Locking;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework;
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
            var (shown, type) = Ui.Run(() =>
            {
                using var context = new DataContext();
                var form = (OrderEditForm)FormManager.Edit(context.Get<Order>(1L));
                try
                {
                    string text = form.NameEdit.Text;
                    form.NameEdit.EditValue = "Renamed";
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
    }
}
