using System.Data;
using System.ServiceModel;
using System.Xml.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server;
using Jaltalia.Locking;
using Jaltalia.ServiceModel;
using Xunit;

namespace Jaltalia.DataServer.Tests
{
    /// <summary>
    /// The server's database jobs through <see cref="JaltaliaServerManager"/> against database Pg of App.config
    /// (PostgreSQL standing in for SQL Server; stubs/PostgreSqlServer/setup.sh creates it with its sample rows).
    /// </summary>
    public class PostgreSqlServerTests
    {
        private const string App = "TestApp", Db = "Pg";
        private readonly JaltaliaServerManager manager = new JaltaliaServerManager();

        private long NewId() => Convert.ToInt64(manager.GetSequenceValue("user", App, Db, "sales", "order_seq"));

        private int Update(UpdateKind kind, string table, long id, params (string Name, object Value, object OldValue)[] columns)
        {
            var change = new UpdateDatabase(Db);
            var item = change.AddTable("sales", table).AddObject(kind);
            var key = item.AddColumn("id");
            key.Value = key.OldValue = key.NewValue = id;
            key.IsPrimaryKey = key.UseInWhereClause = true;
            foreach (var (name, value, oldValue) in columns)
            {
                var column = item.AddColumn(name);
                column.Value = column.NewValue = value;
                column.OldValue = oldValue;
                column.UseInWhereClause = kind == UpdateKind.Update;
                column.LogValue = true;
            }
            return manager.UpdateData("user", App, new[] { change }, null, null);
        }

        private DataTable Customer(long id) => manager.QueryData("user", App, Db, "select name, city from sales.customer where id = :id", 10, new object[] { id }, null);

        [Fact]
        public void QueryDataReturnsTheRows()
        {
            var table = manager.QueryData("user", App, Db, "select id, name from sales.customer where id <= :1 order by id", 10, new object[] { 3L }, null);

            Assert.Equal(new object[] { "Muster AG", "Beispiel GmbH", "Probe SA" }, table.Rows.Cast<DataRow>().Select(row => row["name"]).ToArray());
        }

        [Fact]
        public void QueryObjectsStreamsTheLiveRowsOfATable()
        {
            var query = new QueryObjectsParameter { DatabaseName = Db, SchemaName = "sales", TableName = "orders" };
            query.Add("customer_id", 1L);

            using (var stream = manager.QueryObjects("user", App, new[] { query }, null, DataAccessXmlVersion.Default))
            using (var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default))
            {
                var rows = XDocument.Load(reader).Root.Descendants().Where(element => element.Attribute("amount") != null).ToList();
                Assert.Equal(new[] { "10", "11" }, rows.Select(row => row.Attribute("id").Value));
            }
        }

        [Fact]
        public void QueryScalarReturnsOneValue()
        {
            Assert.Equal(2L, manager.QueryScalar("user", App, Db, "select count(*) from sales.orders where customer_id = :customer and id < 100", new object[] { 1L }, null, null));
        }

        [Fact]
        public void ExecuteProcedureReturnsTheOutputParameters()
        {
            var result = manager.ExecuteProcedure("user", App, Db, "sales.order_total", new object[] { 1L }, null, null);

            Assert.Equal((200.50m, 2L), ((decimal)result["total"], (long)result["order_count"]));
        }

        [Fact]
        public void UpdateDataInsertsUpdatesAndDeletes()
        {
            long id = NewId();

            Assert.Equal(1, Update(UpdateKind.Insert, "customer", id, ("name", "Neu AG", null), ("city", "Chur", null)));
            Assert.Equal(1, Update(UpdateKind.Update, "customer", id, ("name", "Neu AG (Chur)", "Neu AG")));
            Assert.Equal("Neu AG (Chur)", Customer(id).Rows[0]["name"]);

            Assert.Equal(1, Update(UpdateKind.Delete, "customer", id));
            Assert.Empty(Customer(id).Rows);
        }

        [Fact]
        public void UpdateOfAStaleRowIsAConcurrencyConflict()
        {
            long id = NewId();
            Update(UpdateKind.Insert, "customer", id, ("name", "Alt AG", null));
            Update(UpdateKind.Update, "customer", id, ("name", "Neu AG", "Alt AG"));

            // the server logs the JaltaliaDbConcurrencyException; an untrusted client gets a fault without it
            Assert.Throws<FaultException<FaultDetail>>(() => Update(UpdateKind.Update, "customer", id, ("name", "Andere AG", "Alt AG")));
            Assert.Equal("Neu AG", Customer(id).Rows[0]["name"]);
        }

        [Fact]
        public void FailedStatementRollsBackTheWholeUpdate()
        {
            long id = NewId();
            var change = new UpdateDatabase(Db);
            var table = change.AddTable("sales", "customer");
            foreach (var name in new[] { "Erste AG", null })
            {
                var item = table.AddObject(UpdateKind.Insert);
                var key = item.AddColumn("id");
                key.Value = id;
                key.IsPrimaryKey = true;
                item.AddColumn("name").Value = name;
            }

            Assert.Throws<FaultException<FaultDetail>>(() => manager.UpdateData("user", App, new[] { change }, null, null));
            Assert.Empty(Customer(id).Rows);
        }

        [Fact]
        public void InsertBringsBackAPseudoDeletedRow()
        {
            long id = NewId();
            Update(UpdateKind.Insert, "orders", id, ("customer_id", 2L, null), ("amount", 5m, null));
            manager.ExecuteNonQuery("user", App, Db, "update sales.orders set deleted_ = 1 where id = :id", new object[] { id }, null, null);

            Assert.Equal(1, Update(UpdateKind.Insert, "orders", id, ("customer_id", 3L, null), ("quantity", 7L, null)));

            var row = manager.QueryData("user", App, Db, "select customer_id, amount, quantity, deleted_ from sales.orders where id = :id", 10, new object[] { id }, null).Rows[0];
            Assert.Equal(new object[] { 3L, 0m, 7, (short)0 }, row.ItemArray);
        }

        [Fact]
        public void ReadOnlyApplicationMayNotWrite()
        {
            Assert.Throws<FaultException<FaultDetail>>(() => manager.ExecuteNonQuery("user", "ReaderApp", Db, "delete from sales.orders", null, null, null));
            Assert.Equal(1, manager.QueryData("user", "ReaderApp", Db, "select 1 from sales.orders where id = 10", 10, null, null).Rows.Count);
        }

        [Fact]
        public void SequenceValuesFollowEachOther()
        {
            long first = NewId();
            var next = manager.GetSequenceValues("user", App, Db, "sales", "order_seq", 3);

            Assert.Equal(new[] { first + 1, first + 2, first + 3 }, next);
            Assert.Contains("order_seq", manager.GetSequenceNames("user", App, Db, "sales", true));
            Assert.Equal(new[] { "sales" }, manager.GetSchemaNames("user", App, Db, SchemaKind.Sequence, true));
        }

        [Fact]
        public void MetaTableDescribesTheColumns()
        {
            var table = manager.GetMetaTable("user", App, Db, "sales", "orders", true);

            Assert.Equal(new[] { "id", "customer_id", "amount", "quantity", "deleted_", "row_no" }, table.Columns.Select(column => column.Name));
            Assert.Equal(0, table["id"].PrimaryKeyIndex);
            Assert.Equal(-1, table["customer_id"].PrimaryKeyIndex);
            Assert.Equal(typeof(long), table["customer_id"].DataType);
            Assert.False(table["customer_id"].IsNullable);
            Assert.True(table["quantity"].IsNullable);
            Assert.Equal(typeof(decimal), table["amount"].DataType);
            Assert.Equal((12, 2, "0"), (table["amount"].Length, table["amount"].Scale, table["amount"].DefaultValue));
            Assert.True(table["row_no"].IsCalculated);
            Assert.Equal("deleted_", table.PseudoDeleteColumn.Name);
            Assert.Contains("orders", manager.GetTableNames("user", App, Db, "sales", true));
            Assert.Equal(new[] { "it", "sales" }, manager.GetSchemaNames("user", App, Db, SchemaKind.Table, true));
        }

        [Fact]
        public void LockOfASecondOwnerIsRefused()
        {
            var key = new LockKey(new TableIdentifier(Db, "sales", "customer"), NewId().ToString());

            Assert.Null(manager.TryAcquireLocks("anna", App, "session-a", TimeSpan.FromMinutes(5), new[] { key }));
            var refused = Assert.Single(manager.TryAcquireLocks("bert", App, "session-b", TimeSpan.FromMinutes(5), new[] { key }));
            Assert.Equal(("anna", "session-a"), (refused.UserIdentifier, refused.SessionId));
            Assert.Single(manager.ListLocks("bert", App, new ListLocksRequest { LockId = key.LockId }));
            Assert.Equal(1, manager.RefreshLocks("anna", App, "session-a", TimeSpan.FromMinutes(10)));

            manager.ReleaseLocks("anna", App, "session-a", new[] { key });
            Assert.Null(manager.TryAcquireLocks("bert", App, "session-b", TimeSpan.FromMinutes(5), new[] { key }));
            manager.ReleaseLocks("bert", App, "session-b", null);
        }

        [Fact]
        public void CancelStopsARunningQuery()
        {
            var query = Task.Run(() => manager.QueryScalar("user", App, Db, "select pg_sleep(30)", null, null, "cancel-1"));
            // a cancel reaches only a statement the database already runs
            Assert.True(SpinWait.SpinUntil(() => 0L < (long)manager.QueryScalar("user", App, Db, "select count(*) from pg_stat_activity where state = 'active' and query like '%pg_sleep(30)%' and pid <> pg_backend_pid()", null, null, null), TimeSpan.FromSeconds(20)));

            manager.Cancel("user", App, "cancel-1");

            var error = Assert.Throws<AggregateException>(() => query.Wait(TimeSpan.FromSeconds(10)));
            Assert.IsType<FaultException<FaultDetail>>(error.InnerException);
        }

        [Fact]
        public void DbNowIsTheDatabaseTime()
        {
            Assert.InRange(manager.GetDbNow("user", App, Db), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }
    }
}
