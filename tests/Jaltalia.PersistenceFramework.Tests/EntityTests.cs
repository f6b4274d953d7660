/*
 * Exercises the entity layer against the in-memory mock server: metadata, inserting and deleting
 * aggregates, rollbacks, validation, read-only access, copying, locks, tenants and the setup
 * cache. Each test starts from fresh mock rows set up by the constructor. Committed changes are
 * checked in two ways: through MockHelper's record of the last update batch it received, and
 * through a second context that reads the rows again.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class EntityTests
    {
        public EntityTests() => MockDataAccess.Initialize();

        /// <summary>
        /// Names of the tables in the last update batch that hold at least one row change of the
        /// given kind. A table appears once per database entry, even when it holds several such
        /// rows.
        /// </summary>
        private static IEnumerable<UpdateTable> Sent(UpdateKind kind) =>
            MockHelper.LastChanges.SelectMany(db => db.Tables).Where(table => table.Objects.Any(o => o.UpdateKind == kind));

        [Fact]
        public void EntityDefinitionIsInspected()
        {
            var helper = QueryHelper.GetHelper(typeof(Order));

            // The key is ID alone, and the table holds ID and NAME in the order OrderData declares
            // them.
            Assert.Equal(new[] { "ID" }, helper.PrimaryKeyFields.Select(field => field.DbFieldName));
            Assert.Equal(new[] { "ID", "NAME" }, helper.DatabaseFields.Select(field => field.DbFieldName));
            Assert.Equal("Orders", helper.TableIdentifier.TableName);
        }

        [Fact]
        public void NewOrderIsInsertedWithItsLinesAndTriggerFires()
        {
            using (var context = new DataContext())
            {
                // Key 3 is not among the stored orders, so New accepts it;
                // NewEntityWithAStoredKeyIsRefused shows that a stored key is refused.
                var order = context.New<Order>(3L);
                order.Name = "Third";
                // Only the line number is given here; the test expects the line to be stored under
                // order 3 and read back through its Lines.
                order.Lines.AddNew(EntityKey.Create(1L)).Item = "Glue";
                context.Commit(true);
            }

            // The insert batch lists the master table before its detail table.
            Assert.Equal(new[] { "Orders", "OrderLines" }, Sent(UpdateKind.Insert).Select(table => table.TableName));
            // Inserted is static and no constructor clears it, so this only checks that 3 is
            // present rather than comparing the whole list.
            Assert.Contains(3L, OrderTrigger.Inserted);
            // A second context is used so the read does not come from the committing context's own
            // entities.
            using var other = new DataContext();
            Assert.Equal("Glue", other.Get<Order>(3L).Lines.Single().Item);
        }

        [Fact]
        public void NewOrderRefersToANewCustomerOfItsContext()
        {
            using (var context = new DataContext())
            {
                var customer = context.New<Customer>(103L);
                var order = context.New<CustomerOrder>(1L);
                order.CustomerId = 103L;
                // The reference resolves key 103 to the uncommitted customer of this same context.
                Assert.Same(customer, order.Customer);
                context.Commit(true);
            }

            // The referenced customer is inserted before the order that refers to it.
            Assert.Equal(new[] { "Customers", "CustomerOrders" }, Sent(UpdateKind.Insert).Select(table => table.TableName));
        }

        [Fact]
        public void DeletedOrderIsDeletedWithItsLines()
        {
            using (var context = new DataContext())
            {
                context.Get<Order>(2L).Delete();
                context.Commit(true);
            }

            // Sorting by name keeps the check independent of the order the deletes are sent in;
            // deleting the root also deletes its lines.
            Assert.Equal(new[] { "OrderLines", "Orders" }, Sent(UpdateKind.Delete).Select(table => table.TableName).OrderBy(name => name, StringComparer.Ordinal));
            using var other = new DataContext();
            Assert.False(other.TryGet<Order>(out _, 2L));
        }

        [Fact]
        public void RollbackGoesBackToTheSavePointOrTheStoredValues()
        {
            using var context = new DataContext();
            var order = context.Get<Order>(1L);
            order.Name = "Kept";
            // The save point records Name as "Kept"; Rollback with it restores that value, and
            // Rollback without one restores the stored "First".
            var savePoint = context.CreateSavePoint();
            order.Name = "Dropped";

            context.Rollback(savePoint);
            Assert.Equal("Kept", order.Name);
            context.Rollback();
            Assert.Equal("First", order.Name);
        }

        [Fact]
        public void ValidatorsStopTheCommit()
        {
            using var context = new DataContext();
            var order = context.New<Order>(4L);
            order.Lines.AddNew(EntityKey.Create(1L));

            Assert.False(context.TryValidate(out var errors));
            var messages = string.Join(" ", errors.SelectMany(e => e.Value.Values).SelectMany(l => l).Select(e => e.ToString()));
            Assert.Contains("An order line needs an item.", messages);
            // Order 4 has neither a name nor an item on its line, so the commit throws, and its
            // exception names the missing order name.
            Assert.Contains("An order needs a name.", Assert.ThrowsAny<Exception>(() => context.Commit(true)).ToString());
            // No update call reached the server, so a failed validation sends nothing.
            Assert.Equal(0, MockHelper.UpdateDataCalls);
        }

        [Fact]
        public void ReadOnlyContextRefusesChanges()
        {
            // DataContext.ReadOnly is shared; its setter throws and the stored value is kept.
            var order = DataContext.ReadOnly.Get<Order>(1L);

            Assert.ThrowsAny<Exception>(() => order.Name = "Changed");
            Assert.Equal("First", order.Name);
        }

        [Fact]
        public void NewEntityWithAStoredKeyIsRefused()
        {
            using var context = new DataContext();
            // Loading order 1 first gives New a stored key to clash with.
            _ = context.Get<Order>(1L);

            Assert.ThrowsAny<Exception>(() => context.New<Order>(1L));
        }

        [Fact]
        public void CopyHelpersCopyBetweenEntityAndObject()
        {
            using var context = new DataContext();
            var dto = context.Get<Order>(1L).ConvertTo<OrderDto>();
            Assert.Equal((1L, "First"), (dto.Id, dto.Name));

            var draft = context.New<Order>(5L);
            draft.CopyPropertiesFrom(new OrderDto { Id = 9L, Name = "Copied" }, CopyPropertiesOptions.None, new[] { nameof(OrderDto.Id) });
            Assert.Equal((5L, "Copied"), (draft.Id, draft.Name));
        }

        [Fact]
        public void LockingARefreshedEntityLeavesItUnchanged()
        {
            using var context = new DataContext();
            var order = context.Get<Order>(1L);
            // Reading the whole table refreshes order 1 in this context before it is locked, and
            // the lock must not mark it as changed.
            _ = context.GetTable<Order>().ToList();

            order.AcquireLock();
            Assert.Equal(System.Data.DataRowState.Unchanged, order.RowState);
        }

        [Fact]
        public void UndoingChangesReleasesTheLock()
        {
            using var context = new DataContext();
            var order = context.Get<Order>(1L);
            order.Name = "Changed";
            // Changing a property takes the entity's lock, owned by its context.
            Assert.Same(context, ((IBusinessEntity)order).LockInfo.Owner);

            order.UndoChanges();
            Assert.Equal("First", order.Name);
            Assert.Null(((IBusinessEntity)order).LockInfo.Owner);
        }

        [Fact]
        public void UnknownTenantIsRefused()
        {
            // Tenants are looked up in the Tenants setup table; 99 is not among them, so the
            // context constructor throws.
            EntityBasedTenantManager.Initialize<Tenant>();

            Assert.Equal("Tenant not found: 99.", Assert.Throws<InvalidOperationException>(() => new DataContext(99L)).Message);
        }

        [Fact]
        public void SetupEntitiesAreReadOnceAndServedFromTheCache()
        {
            using var context = new DataContext();
            Assert.Equal(new[] { "France", "Switzerland" }, context.GetList<Country>().Select(country => country.Name).OrderBy(name => name));
            // Select calls are counted after the first read of the setup table; the later reads
            // through the shared read-only context must add none.
            var calls = MockHelper.SelectDataCalls;

            Assert.Equal("France", DataContext.ReadOnly.Get<Country>("FR").Name);
            Assert.Equal(2, DataContext.ReadOnly.GetList<Country>().Count);
            Assert.Equal(calls, MockHelper.SelectDataCalls);
        }
    }
}
