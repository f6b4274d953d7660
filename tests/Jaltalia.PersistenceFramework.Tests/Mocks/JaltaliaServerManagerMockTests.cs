/*
 * Tests the in-memory server mock behind the framework. A committed change arrives as one update
 * batch and is visible to a new context, and a row that cannot be updated rolls back the whole
 * batch. A lock refuses a second owner, and the entity tester rejects a badly keyed reference.
 * Broken and BrokenData exist only for that last test.
 */
using System;
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests.Mocks
{
    /// <summary>
    /// Refers to an order with two key members against its one.
    /// </summary>
    [Persistence("TestDb", "dbo", "Broken")]
    public sealed class BrokenData
    {
        public long? Id;
        public long? OrderId;
    }

    public sealed class Broken : BusinessEntity<Broken, BrokenData>, IAggregateRoot
    {
        public static readonly Properties<BrokenData>.LongMemberInfo IdInfo = new("Id", "ID", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<BrokenData>.LongMemberInfo OrderIdInfo = new("OrderId", "ORDER_ID", data => data.OrderId, (data, value) => data.OrderId = value);
        /// <summary>
        /// The source side names two key members, ID and ORDER_ID, while Order's key has only ID;
        /// this length mismatch is what EntityTester reports.
        /// </summary>
        public static readonly ReferenceMemberInfo<Order> OrderInfo = ReferenceHelper.CreateMemberInfo<Broken, BrokenData, Order, OrderData>(
            "Order", EntityReferenceOptions.ForeignKey, broken => broken.order, ReferenceHelper.DefineKey(IdInfo, OrderIdInfo), ReferenceHelper.DefineKey(Order.IdInfo));

        private readonly EntityReference<Order> order = OrderInfo.CreateReference();

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }
    }

    public sealed class JaltaliaServerManagerMockTests
    {
        public JaltaliaServerManagerMockTests() => MockDataAccess.Initialize();

        [Fact]
        public void CommittedChangeIsSentAndSeenByAnotherContext()
        {
            using (var context = new DataContext())
            {
                var order = context.Get<Order>(1L);
                Assert.Equal("First", order.Name);
                Assert.Equal(new[] { "Pen", "Ink" }, order.Lines.OrderBy(line => line.LineNo).Select(line => line.Item));
                order.Name = "Changed";
                context.Commit(true);
            }

            // One update call with one affected record: only the changed order row is sent, not
            // its lines.
            Assert.Equal(1, MockHelper.UpdateDataCalls);
            Assert.Equal(1, MockHelper.LastAffectedRecords);
            // The batch holds one database with one table and one row change, an update carrying
            // NAME's new value.
            var table = MockHelper.LastChanges!.Single().Tables.Single();
            Assert.Equal("Orders", table.TableName);
            var change = table.Objects.Single();
            Assert.Equal(UpdateKind.Update, change.UpdateKind);
            Assert.Equal("Changed", change.Columns.Single(column => column.Name == "NAME").NewValue);

            using (var context = new DataContext())
            {
                Assert.Equal("Changed", context.Get<Order>(1L).Name);
                Assert.Equal("Second", context.Get<Order>(2L).Name);
            }
        }

        [Fact]
        public void UpdateOfAMissingRowUndoesTheWholeChange()
        {
            // A batch is built by hand: an insert of order 3 followed by an update of order 99,
            // which the test expects not to be stored.
            var changes = new UpdateDatabase("TestDb");
            var orders = changes.AddTable("dbo", "Orders");
            var insert = orders.AddObject(UpdateKind.Insert);
            insert.AddColumn("ID").Value = 3L;
            insert.AddColumn("NAME").Value = "Third";
            var update = orders.AddObject(UpdateKind.Update);
            var key = update.AddColumn("ID");
            key.Value = 99L;
            // The ID column only locates the row: it is not changed, and it goes into the WHERE
            // clause as the primary key.
            key.ChangeValue = false;
            key.IsPrimaryKey = key.UseInWhereClause = true;
            update.AddColumn("NAME").NewValue = "Lost";

            IJaltaliaServerManager server = new JaltaliaServerManagerMock();
            // The update matches no row, so the server throws a concurrency exception.
            Assert.Throws<JaltaliaDbConcurrencyException>(() => server.UpdateData("user", "test", new[] { changes }, null!, null!));

            using var context = new DataContext();
            // Order 3 is absent afterwards, so the insert that came before the failing update was
            // undone as well.
            Assert.False(context.TryGet<Order>(out _, 3L));
        }

        [Fact]
        public void LockHeldByOneOwnerIsRefusedToAnother()
        {
            using var context = new DataContext();
            Assert.True(context.Get<Order>(2L).TryAcquireLock());
            // The context holds exactly one lock, the one on order 2.
            var held = ClientLockManager.Instance.ListLocks(context).Single();

            // A new owner asking for the same key gets false, along with the current holder's
            // details, whose session is the context's.
            Assert.False(ClientLockManager.Instance.TryAcquireLock(new LockOwner(), TimeSpan.FromMinutes(1), held.Key, out var refused));
            Assert.Equal(((ILockOwner)context).SessionId, refused.SessionId);
        }

        [Fact]
        public void EntityTesterReportsWrongKeyLength()
        {
            // The tester checks the entities of the test assembly and throws when one is wrongly
            // defined.
            var exception = Assert.ThrowsAny<Exception>(() => EntityTester.TestAssembly(typeof(Broken).Assembly));

            // The report names the broken root only; the well defined order aggregate passes.
            Assert.Contains("'" + nameof(Broken) + "'", exception.Message);
            Assert.DoesNotContain("'" + nameof(Order) + "'", exception.Message);
        }
    }
}
