using System;
using System.Linq;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using Jaltalia.Mocks;
using Jaltalia.PersistenceFramework.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests.Mocks
{
    [Persistence("TestDb", "dbo", "Orders")]
    public sealed class OrderData
    {
        public long? Id;
        public string Name;
    }

    public sealed class Order : BusinessEntity<Order, OrderData>, IAggregateRoot
    {
        public static readonly Properties<OrderData>.LongMemberInfo IdInfo = new("Id", "ID", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<OrderData>.StringMemberInfo NameInfo = new("Name", "NAME", data => data.Name, (data, value) => data.Name = value);
        public static readonly ReferenceMemberInfo<OrderLine> LinesInfo = ReferenceHelper.CreateMemberInfo<Order, OrderData, OrderLine, OrderLineData>(
            "Lines", EntityReferenceOptions.MasterDetail, order => order.lines, ReferenceHelper.DefineKey(IdInfo), ReferenceHelper.DefineKey(OrderLine.OrderIdInfo));

        private readonly EntityReference<OrderLine> lines = LinesInfo.CreateReference();

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }

        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }

        public BusinessEntityList<OrderLine> Lines => lines.InternalItems;
    }

    [Persistence("TestDb", "dbo", "OrderLines"), Aggregated(typeof(OrderData))]
    public sealed class OrderLineData
    {
        public long? OrderId;
        public long? LineNo;
        public string Item;
    }

    public sealed class OrderLine : BusinessEntity<OrderLine, OrderLineData>, IAggregated<Order>
    {
        public static readonly Properties<OrderLineData>.LongMemberInfo OrderIdInfo = new("OrderId", "ORDER_ID", data => data.OrderId, (data, value) => data.OrderId = value);
        public static readonly Properties<OrderLineData>.LongMemberInfo LineNoInfo = new("LineNo", "LINE_NO", data => data.LineNo, (data, value) => data.LineNo = value);
        public static readonly Properties<OrderLineData>.StringMemberInfo ItemInfo = new("Item", "ITEM", data => data.Item, (data, value) => data.Item = value);

        public long OrderId { get => GetValue(OrderIdInfo); set => SetValue(OrderIdInfo, value); }

        public long LineNo { get => GetValue(LineNoInfo); set => SetValue(LineNoInfo, value); }

        public string Item { get => GetValue(ItemInfo); set => SetValue(ItemInfo, value); }
    }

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
        public static readonly ReferenceMemberInfo<Order> OrderInfo = ReferenceHelper.CreateMemberInfo<Broken, BrokenData, Order, OrderData>(
            "Order", EntityReferenceOptions.ForeignKey, broken => broken.order, ReferenceHelper.DefineKey(IdInfo, OrderIdInfo), ReferenceHelper.DefineKey(Order.IdInfo));

        private readonly EntityReference<Order> order = OrderInfo.CreateReference();

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }
    }

    public sealed class JaltaliaServerManagerMockTests : IDisposable
    {
        public JaltaliaServerManagerMockTests()
        {
            MockHelper.InitializeDataAccessMocks();
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
        }

        /// <summary>
        /// The other test classes of this assembly set up the in-memory data access only once, so it is put back.
        /// </summary>
        public void Dispose()
        {
            MockHelper.CleanupDataAccessMocks();
            FrameworkConfig.Initialize(EntityTests.DataAccess, new ZeroClientLockManager(), TimeSpan.Zero);
        }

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

            Assert.Equal(1, MockHelper.UpdateDataCalls);
            Assert.Equal(1, MockHelper.LastAffectedRecords);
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
            var changes = new UpdateDatabase("TestDb");
            var orders = changes.AddTable("dbo", "Orders");
            var insert = orders.AddObject(UpdateKind.Insert);
            insert.AddColumn("ID").Value = 3L;
            insert.AddColumn("NAME").Value = "Third";
            var update = orders.AddObject(UpdateKind.Update);
            var key = update.AddColumn("ID");
            key.Value = 99L;
            key.ChangeValue = false;
            key.IsPrimaryKey = key.UseInWhereClause = true;
            update.AddColumn("NAME").NewValue = "Lost";

            IJaltaliaServerManager server = new JaltaliaServerManagerMock();
            Assert.Throws<JaltaliaDbConcurrencyException>(() => server.UpdateData("user", "test", new[] { changes }, null!, null!));

            using var context = new DataContext();
            Assert.False(context.TryGet<Order>(out _, 3L));
        }

        [Fact]
        public void LockHeldByOneOwnerIsRefusedToAnother()
        {
            using var context = new DataContext();
            Assert.True(context.Get<Order>(2L).TryAcquireLock());
            var held = ClientLockManager.Instance.ListLocks(context).Single();

            Assert.False(ClientLockManager.Instance.TryAcquireLock(new LockOwner(), TimeSpan.FromMinutes(1), held.Key, out var refused));
            Assert.Equal(((ILockOwner)context).SessionId, refused.SessionId);
        }

        [Fact]
        public void EntityTesterReportsWrongKeyLength()
        {
            var exception = Assert.ThrowsAny<Exception>(() => EntityTester.TestAssembly(typeof(Broken).Assembly));

            // The report names the broken root only; the well defined order aggregate passes.
            Assert.Contains("'" + nameof(Broken) + "'", exception.Message);
            Assert.DoesNotContain("'" + nameof(Order) + "'", exception.Message);
        }
    }
}
