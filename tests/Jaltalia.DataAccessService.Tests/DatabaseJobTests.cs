/*
 * Drives the data access service through the WCF client of the shared RunningService fixture. It
 * covers plain and streamed queries, non-query statements, a stored procedure, change sets with
 * concurrency checks and rollback, the change log, the refusal of writes from a read-only
 * application, sequences, table metadata and row locks. Rows a test writes get their ids from
 * sales.order_seq, so concurrent tests do not collide. The DataContext tests first point the
 * framework's own connection at the same host, then load and commit entities through it.
 */
using System.Data;
using System.ServiceModel;
using System.Xml.Linq;
using Jaltalia.Configuration;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework;
using Jaltalia.ServiceModel;
using log4net.Appender;
using Jaltalia.DataServer.Tests;
using Xunit;

namespace Jaltalia.DataAccessService.Tests
{
    /// <summary>
    /// The server's database jobs over WCF against database Pg of App.config (PostgreSQL standing in for SQL Server;
    /// stubs/PostgreSqlServer/setup.sh creates it with its sample rows). Each test takes new ids from the sequence and
    /// removes the rows it writes. Cancel of a running query stays in-process (Jaltalia.DataServer.Tests, CancelTests).
    /// The entity Customer is the one of Jaltalia.DataServer.Tests (Customer.cs, linked in).
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class DatabaseJobTests
    {
        /// <summary>
        /// User and App are the fixture's identity values, passed on every call; Db names the
        /// database in the configuration.
        /// </summary>
        private const string User = RunningService.User, App = RunningService.App, Db = "Pg";
        private readonly IJaltaliaServerManager client;

        public DatabaseJobTests(RunningService host)
        {
            client = host.Client;
        }

        /// <summary>
        /// Draws one value from sales.order_seq; Convert.ToInt64 turns the returned numeric value
        /// into a long.
        /// </summary>
        private long NewId() => Convert.ToInt64(client.GetSequenceValue(User, App, Db, "sales", "order_seq"));

        /// <summary>
        /// Returns the count of affected rows that the server reports.
        /// </summary>
        private int Execute(string sql, params object[] values) => client.ExecuteNonQuery(User, App, Db, sql, values, null, null);

        /// <summary>
        /// Builds a one-row change set for a table of the sales schema, sends it with UpdateData
        /// and returns the count of affected rows. The id is always the primary key and is always
        /// in the WHERE clause. Each extra column carries a new value and an old value. For
        /// example, Update(Update, "customer", 5, ("name", "B", "A")) changes row 5 only while its
        /// name is still A.
        /// </summary>
        private int Update(UpdateKind kind, string table, long id, params (string Name, object Value, object OldValue)[] columns)
        {
            var change = new UpdateDatabase(Db);
            var item = change.AddTable("sales", table).AddObject(kind);
            var key = item.AddColumn("id");
            // The key itself does not change, so its value, old value and new value all equal the
            // id.
            key.Value = key.OldValue = key.NewValue = id;
            key.IsPrimaryKey = key.UseInWhereClause = true;
            foreach (var (name, value, oldValue) in columns)
            {
                var column = item.AddColumn(name);
                column.Value = column.NewValue = value;
                column.OldValue = oldValue;
                // Inserts and deletes match on the key alone; updates also compare the old values,
                // and a stale old value then matches no row.
                column.UseInWhereClause = kind == UpdateKind.Update;
                // LogValue marks the column for the change log, whose output
                // ChangesAreWrittenToTheChangeLog looks for.
                column.LogValue = true;
            }
            return client.UpdateData(User, App, new[] { change }, null, null);
        }

        /// <summary>
        /// Reads back name and city of one customer; an empty table shows that the row is absent.
        /// </summary>
        private DataTable Customer(long id) => client.QueryData(User, App, Db, "select name, city from sales.customer where id = :id", 10, new object[] { id }, null);

        [Fact]
        public void QueryDataReturnsTheRows()
        {
            // Expects the sample rows with ids 1 to 3; :1 binds the first parameter value, 3L.
            var table = client.QueryData(User, App, Db, "select id, name from sales.customer where id <= :1 order by id", 10, new object[] { 3L }, null);

            Assert.Equal(new object[] { "Muster AG", "Beispiel GmbH", "Probe SA" }, table.Rows.Cast<DataRow>().Select(row => row["name"]).ToArray());
        }

        [Fact]
        public void QueryDataStreamedReturnsTheRows()
        {
            // The same query as above, sent as a QueryDataParameter so the result comes back as an
            // XML stream.
            var query = new QueryDataParameter { DatabaseName = Db, SqlCommand = "select id, name from sales.customer where id <= :1 order by id", Parameters = new object[] { 3L } };

            using (var stream = client.QueryDataStreamed(User, App, new[] { query }, null, DataAccessXmlVersion.Default))
            using (var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default))
            {
                // The stream holds an XML Schema part declaring a table named
                // database.schema.table, then one DataRow element per row with its columns as
                // attributes.
                var root = XDocument.Load(reader).Root;
                Assert.Contains(root.Descendants(XName.Get("element", "http://www.w3.org/2001/XMLSchema")), element => (string)element.Attribute("name") == "Pg.sales.customer");
                Assert.Equal(new[] { "Muster AG", "Beispiel GmbH", "Probe SA" }, root.Descendants("DataRow").Select(row => row.Attribute("name").Value));
            }
        }

        [Fact]
        public void QueryObjectsStreamsTheMetaTableAndTheLiveRowsOfATable()
        {
            // QueryObjects selects rows by the column values added with Add; here it asks for all
            // orders of customer 1.
            var query = new QueryObjectsParameter { DatabaseName = Db, SchemaName = "sales", TableName = "orders" };
            query.Add("customer_id", 1L);

            using (var stream = client.QueryObjects(User, App, new[] { query }, null, DataAccessXmlVersion.Default))
            using (var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default))
            {
                var root = XDocument.Load(reader).Root;
                // The meta table flags deleted_ as the pseudo-delete column.
                Assert.Equal("true", root.Element("MetaTable").Elements("MetaColumn").Single(column => (string)column.Attribute("Name") == "deleted_").Attribute("IsPseudoDeleteColumn").Value);
                // Only row elements carry an amount attribute, which separates them from the meta
                // table's elements.
                var rows = root.Descendants().Where(element => element.Attribute("amount") != null).ToList();
                Assert.Equal(new[] { "10", "11" }, rows.Select(row => row.Attribute("id").Value));
            }
        }

        [Fact]
        public void QueryScalarReturnsOneValue()
        {
            // The id < 100 bound confines the count to low ids; customer 1 has two orders there.
            Assert.Equal(2L, client.QueryScalar(User, App, Db, "select count(*) from sales.orders where customer_id = :customer and id < 100", new object[] { 1L }, null, null));
        }

        [Fact]
        public void ExecuteNonQueryCountsTheRowsAndExecuteProcedureReturnsTheOutputParameters()
        {
            // Two ids are reserved at once and bound as :1 and :2 in both statements.
            var ids = client.GetSequenceValues(User, App, Db, "sales", "order_seq", 2).Cast<object>().ToArray();
            // The multi-row insert reports both rows, and the delete of the same ids reports 2
            // again, which also cleans them up.
            Assert.Equal(2, Execute("insert into sales.orders (id, customer_id, amount) values (:1, 2, 3), (:2, 2, 4)", ids));
            Assert.Equal(2, Execute("delete from sales.orders where id in (:1, :2)", ids));

            // Output parameters come back keyed by name; for customer 1 the data gives a total of
            // 200.50 over two orders.
            var result = client.ExecuteProcedure(User, App, Db, "sales.order_total", new object[] { 1L }, null, null);
            Assert.Equal((200.50m, 2L), ((decimal)result["total"], (long)result["order_count"]));
        }

        [Fact]
        public void UpdateDataInsertsUpdatesAndDeletes()
        {
            long id = NewId();

            // The insert passes null old values because no previous row exists.
            Assert.Equal(1, Update(UpdateKind.Insert, "customer", id, ("name", "Neu AG", null), ("city", "Chur", null)));
            // The update matches only while the name is still Neu AG.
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
            // From here on the database holds Neu AG, while the next call still claims the old
            // value Alt AG.
            Update(UpdateKind.Update, "customer", id, ("name", "Neu AG", "Alt AG"));

            // the server logs the JaltaliaDbConcurrencyException; an untrusted client gets a fault without it
            Assert.Throws<FaultException<FaultDetail>>(() => Update(UpdateKind.Update, "customer", id, ("name", "Andere AG", "Alt AG")));
            // The refused update left the row unchanged.
            Assert.Equal("Neu AG", Customer(id).Rows[0]["name"]);
            Execute("delete from sales.customer where id = :id", id);
        }

        [Fact]
        public void FailedStatementRollsBackTheWholeUpdate()
        {
            long id = NewId();
            var change = new UpdateDatabase(Db);
            var table = change.AddTable("sales", "customer");
            // The second insert reuses the same id and has a null name, so it cannot succeed.
            foreach (var name in new[] { "Erste AG", null })
            {
                var item = table.AddObject(UpdateKind.Insert);
                var key = item.AddColumn("id");
                key.Value = id;
                key.IsPrimaryKey = true;
                item.AddColumn("name").Value = name;
            }

            Assert.Throws<FaultException<FaultDetail>>(() => client.UpdateData(User, App, new[] { change }, null, null));
            // The first insert, which alone would succeed, is absent as well, so the change set
            // was applied as a whole or not at all.
            Assert.Empty(Customer(id).Rows);
        }

        [Fact]
        public void InsertBringsBackAPseudoDeletedRow()
        {
            long id = NewId();
            Update(UpdateKind.Insert, "orders", id, ("customer_id", 2L, null), ("amount", 5m, null));
            // Marks the row pseudo-deleted by setting deleted_ directly, not through UpdateData.
            Execute("update sales.orders set deleted_ = 1 where id = :id", id);

            // Inserting the same id again revives the marked row instead of failing on the key,
            // and the count is 1.
            Assert.Equal(1, Update(UpdateKind.Insert, "orders", id, ("customer_id", 3L, null), ("quantity", 7L, null)));

            var row = client.QueryData(User, App, Db, "select customer_id, amount, quantity, deleted_ from sales.orders where id = :id", 10, new object[] { id }, null).Rows[0];
            // Columns left out of the second insert are reset: amount goes back to its default 0,
            // deleted_ is 0 again and quantity is 7; the boxed types are long, decimal, int and
            // short.
            Assert.Equal(new object[] { 3L, 0m, 7, (short)0 }, row.ItemArray);
            Execute("delete from sales.orders where id = :id", id);
        }

        [Fact]
        public void ChangesAreWrittenToTheChangeLog()
        {
            long id = NewId();
            // The log4net in-memory appender named Memory holds what the change log wrote.
            var memory = (MemoryAppender)JaltaliaLog.GetRepository().GetAppenders().Single(appender => appender.Name == "Memory");

            Update(UpdateKind.Insert, "customer", id, ("name", "Log " + id, null));
            Execute("delete from sales.customer where id = :id", id);

            // CdcManager hands the change set to its providers on a queue of its own
            string line = $"Column - Name = name, Value = Log {id}, OldValue = , NewValue = Log {id}";
            // SpinUntil polls for up to ten seconds and returns false on timeout, which fails the
            // assert.
            Assert.True(SpinWait.SpinUntil(() => memory.GetEvents().Any(logged => logged.RenderedMessage.StartsWith(line, StringComparison.Ordinal)), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void ReadOnlyApplicationMayNotWrite()
        {
            // ReaderApp may only read: the delete comes back as a fault, and the row with id 10 is
            // still there afterwards.
            Assert.Throws<FaultException<FaultDetail>>(() => client.ExecuteNonQuery(User, "ReaderApp", Db, "delete from sales.orders", null, null, null));
            Assert.Equal(1, client.QueryData(User, "ReaderApp", Db, "select 1 from sales.orders where id = 10", 10, null, null).Rows.Count);
        }

        [Fact]
        public void SequenceValuesFollowEachOther()
        {
            long first = NewId();
            var next = client.GetSequenceValues(User, App, Db, "sales", "order_seq", 3);

            // The data server's tests draw from the same sequence at the same time, so the values need only rise.
            Assert.Equal(3, next.Count);
            Assert.True(first < next[0] && next[0] < next[1] && next[1] < next[2]);
            Assert.Contains("order_seq", client.GetSequenceNames(User, App, Db, "sales", true));
            // Only the sales schema holds sequences.
            Assert.Equal(new[] { "sales" }, client.GetSchemaNames(User, App, Db, SchemaKind.Sequence, true));
        }

        [Fact]
        public void MetaTableDescribesTheColumns()
        {
            var table = client.GetMetaTable(User, App, Db, "sales", "orders", true);

            // Columns are listed in table order, including the calculated row_no and the
            // pseudo-delete column deleted_.
            Assert.Equal(new[] { "id", "customer_id", "amount", "quantity", "deleted_", "row_no" }, table.Columns.Select(column => column.Name));
            // PrimaryKeyIndex is the position within the primary key, and -1 marks a column
            // outside it.
            Assert.Equal(0, table["id"].PrimaryKeyIndex);
            Assert.Equal(-1, table["customer_id"].PrimaryKeyIndex);
            Assert.Equal(typeof(long), table["customer_id"].DataType);
            Assert.False(table["customer_id"].IsNullable);
            Assert.True(table["quantity"].IsNullable);
            Assert.Equal(typeof(decimal), table["amount"].DataType);
            // For the decimal column, Length holds the precision 12 and Scale holds 2; the default
            // value comes back as text.
            Assert.Equal((12, 2, "0"), (table["amount"].Length, table["amount"].Scale, table["amount"].DefaultValue));
            Assert.True(table["row_no"].IsCalculated);
            Assert.Equal("deleted_", table.PseudoDeleteColumn.Name);
            Assert.Contains("orders", client.GetTableNames(User, App, Db, "sales", true));
            // The schemas holding tables are it and sales, in that order.
            Assert.Equal(new[] { "it", "sales" }, client.GetSchemaNames(User, App, Db, SchemaKind.Table, true));
        }

        [Fact]
        public void LockOfASecondOwnerIsRefused()
        {
            // A lock key names a table and the row key as text; a fresh id keeps it apart from
            // other tests.
            var key = new LockKey(new TableIdentifier(Db, "sales", "customer"), NewId().ToString());

            // A null result means every requested lock was granted.
            Assert.Null(client.TryAcquireLocks("anna", App, "session-a", TimeSpan.FromMinutes(5), new[] { key }));
            // The refusal lists the locks held by others, each with its owning user and session.
            var refused = Assert.Single(client.TryAcquireLocks("bert", App, "session-b", TimeSpan.FromMinutes(5), new[] { key }));
            Assert.Equal(("anna", "session-a"), (refused.UserIdentifier, refused.SessionId));
            // ListLocks shows the lock to another user as well.
            Assert.Single(client.ListLocks("bert", App, new ListLocksRequest { LockId = key.LockId }));
            // RefreshLocks extends anna's locks in session-a and returns their count, 1.
            Assert.Equal(1, client.RefreshLocks("anna", App, "session-a", TimeSpan.FromMinutes(10)));

            client.ReleaseLocks("anna", App, "session-a", new[] { key });
            Assert.Null(client.TryAcquireLocks("bert", App, "session-b", TimeSpan.FromMinutes(5), new[] { key }));
            client.ReleaseLocks("bert", App, "session-b", null);
        }

        [Fact]
        public void DbNowIsTheDatabaseTime()
        {
            // The database clock must be within one minute of the local clock.
            Assert.InRange(client.GetDbNow(User, App, Db), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        /// <summary>002's DataContext through JaltaliaConnection, which reaches the host by the endpoint of App.config.</summary>
        [Fact]
        public void EntityLoadedByKeyIsChangedCommittedAndReadBack()
        {
            // The helper inserts the customer in Zug and points the framework's connection at the
            // host.
            long id = NewCustomerForContext();

            using (var context = new DataContext())
            {
                var customer = context.Get<Customer>(id);
                Assert.Equal("Zug", customer.City);
                customer.City = "Sitten";
                context.Commit(true);
            }

            // A new context loads the entity from the service again, so it sees the committed
            // value.
            using (var context = new DataContext())
            {
                Assert.Equal("Sitten", context.Get<Customer>(id).City);
            }
            Execute("delete from sales.customer where id = :id", id);
        }

        /// <summary>Under Mono the aborted channel of a failed call takes its channel factory with it.</summary>
        [Fact]
        public void ConnectionQueriesAgainAfterAFault()
        {
            // The binding is set before the connection is created, so the connection is made with
            // it.
            ConnectToHost();
            var connection = new JaltaliaConnection(Db);

            // The first query fails on the server; the second must still work over the same
            // connection.
            Assert.ThrowsAny<Exception>(() => connection.QueryData("select no_such_column from sales.customer"));
            Assert.Equal(new object[] { "Muster AG", "Beispiel GmbH" }, connection.QueryData("select name from sales.customer where id <= 2 order by id").Rows.Cast<DataRow>().Select(row => row["name"]));
        }

        /// <summary>
        /// A blocked UI thread runs nothing posted to its context until the call returns: each load and commit on such a
        /// thread returns within the short send timeout.
        /// </summary>
        [Fact]
        public void CallsOnAThreadWhoseContextRunsNothingPostedReturn()
        {
            long id = NewCustomerForContext();
            // Anything thrown on the worker thread is kept in error and asserted on the test
            // thread after Join.
            Exception error = null;
            var thread = new Thread(() =>
            {
                // From here on, anything posted to this thread's context is dropped, as on a UI
                // thread that is blocked waiting.
                SynchronizationContext.SetSynchronizationContext(new BlockedContext());
                try
                {
                    // Ten rounds, each with a fresh context, a load and a commit; the last round
                    // writes Ort 9.
                    for (int round = 0; round < 10; round++)
                    {
                        using var context = new DataContext();
                        context.Get<Customer>(id).City = "Ort " + round;
                        context.Commit(true);
                    }
                    // The calls must not replace the thread's synchronization context.
                    Assert.IsType<BlockedContext>(SynchronizationContext.Current);
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            });
            thread.Start();
            thread.Join();

            Assert.Null(error);
            Assert.Equal("Ort 9", Customer(id).Rows[0]["city"]);
            Execute("delete from sales.customer where id = :id", id);
        }

        /// <summary>
        /// Post discards every callback; Send is not overridden and keeps the base behaviour.
        /// </summary>
        private sealed class BlockedContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
            }
        }

        /// <summary>Inserts a customer in Zug and lets 002's DataContext reach the host.</summary>
        private long NewCustomerForContext()
        {
            long id = NewId();
            Execute("insert into sales.customer (id, name, city) values (:1, :2, 'Zug')", id, "Context " + id);
            ConnectToHost();
            // Runs after ConnectToHost, which has just set the binding and the application name
            // that the new connection is made under.
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
            return id;
        }

        private static void ConnectToHost()
        {
            // Streamed transfer with the largest message size lets large results through, and the
            // five-second send timeout makes a hung call fail quickly.
            DataAccessServerEndpointElement.DefaultBinding = new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue, SendTimeout = TimeSpan.FromSeconds(5) };
            EnvironmentHelper.ApplicationName = App;
            JaltaliaConnection.Initialize(false);
        }
    }
}
