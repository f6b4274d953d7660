using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Internal;
using Jaltalia.Data.Server;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Xunit;

namespace Jaltalia.DataServer.Tests
{
    [Persistence("Pg", "sales", "orders")]
    public sealed class SalesOrderData
    {
        public long? Id;
        public long? CustomerId;
        public decimal? Amount;
    }

    public sealed class SalesOrder : BusinessEntity<SalesOrder, SalesOrderData>, IAggregateRoot
    {
        /// <summary>
        /// The descriptors map properties to columns of sales.orders; CustomerInfo links
        /// customer_id to Customer.id, which lets a query use o.Customer as a join.
        /// </summary>
        public static readonly Properties<SalesOrderData>.LongMemberInfo IdInfo = new("Id", "id", data => data.Id, (data, value) => data.Id = value);
        public static readonly Properties<SalesOrderData>.LongMemberInfo CustomerIdInfo = new("CustomerId", "customer_id", data => data.CustomerId, (data, value) => data.CustomerId = value);
        public static readonly Properties<SalesOrderData>.DecimalMemberInfo AmountInfo = new("Amount", "amount", data => data.Amount, (data, value) => data.Amount = value);
        public static readonly ReferenceMemberInfo<Customer> CustomerInfo = ReferenceHelper.CreateMemberInfo<SalesOrder, SalesOrderData, Customer, CustomerData>(
            "Customer", EntityReferenceOptions.ForeignKey, order => order.customer, ReferenceHelper.DefineKey(CustomerIdInfo), ReferenceHelper.DefineKey(Customer.IdInfo));

        /// <summary>
        /// Each order gets its own reference holder, which the accessor lambda in CustomerInfo
        /// reads.
        /// </summary>
        private readonly EntityReference<Customer> customer = CustomerInfo.CreateReference();

        public long Id { get => GetValue(IdInfo); set => SetValue(IdInfo, value); }
        public long CustomerId { get => GetValue(CustomerIdInfo); set => SetValue(CustomerIdInfo, value); }
        public decimal Amount { get => GetValue(AmountInfo); set => SetValue(AmountInfo, value); }
        /// <summary>
        /// Read-only: the customer follows from CustomerId through the reference.
        /// </summary>
        public Customer Customer => GetValue(CustomerInfo);
    }

    /// <summary>
    /// 002's DataContext and LINQ provider against database Pg through JaltaliaConnection, with the SQL text of 002's
    /// MsSql stage as it reaches the server. The server runs in-process (LocalJaltaliaServerManagerFactory) because the
    /// subject is the LINQ provider and the SQL it sends; the WCF transport is tested elsewhere. Each test works on three
    /// customers and three orders of its own, removed afterwards.
    /// </summary>
    public sealed class LinqTests : IDisposable
    {
        private readonly JaltaliaServerManager manager = new JaltaliaServerManager();
        /// <summary>
        /// Holds SQL text in the order in which calls reach the proxy.
        /// </summary>
        private readonly List<string> sent = new List<string>();
        private readonly long[] ids;
        private readonly string prefix;

        public LinqTests()
        {
            // The proxy is cast to the interface it was created for, so every framework call
            // passes through Recorder.Invoke before it reaches manager.
            LocalJaltaliaServerManagerFactory.Initialize((IJaltaliaServerManager)new Recorder(manager, sent).GetTransparentProxy());
            EnvironmentHelper.ApplicationName = "TestApp";
            FrameworkConfig.Initialize(new JaltaliaConnection(), ClientLockManager.Instance, TimeSpan.FromMinutes(5));
            // Six ids: ids[0] to ids[2] are customers, ids[3] to ids[5] are orders.
            ids = manager.GetSequenceValues("user", "TestApp", "Pg", "sales", "order_seq", 6).ToArray();
            // The prefix makes the names unique per run, so StartsWith(prefix) matches only this
            // test's customers.
            prefix = $"Linq{ids[0]} ";
            // Alpha and Gamma are in Zug, Beta is in Chur.
            Execute("insert into sales.customer (id, name, city) values (:1, :2, 'Zug'), (:3, :4, 'Chur'), (:5, :6, 'Zug')",
                ids[0], prefix + "Alpha", ids[1], prefix + "Beta", ids[2], prefix + "Gamma");
            // The parameters bind :1=ids[3], :2=ids[0], :3=ids[4], :4=ids[5] and :5=ids[1], so
            // orders ids[3] and ids[4] belong to Alpha with amounts 50 and 70, and ids[5] belongs
            // to Beta with 20.
            Execute("insert into sales.orders (id, customer_id, amount) values (:1, :2, 50), (:3, :2, 70), (:4, :5, 20)", ids[3], ids[0], ids[4], ids[5], ids[1]);
        }

        public void Dispose()
        {
            Execute("delete from sales.orders where customer_id in (:1, :2, :3)", ids[0], ids[1], ids[2]);
            Execute("delete from sales.customer where id in (:1, :2, :3)", ids[0], ids[1], ids[2]);
        }

        /// <summary>
        /// Calls manager directly, not through the recorder, so setup and cleanup SQL never reaches
        /// sent.
        /// </summary>
        private void Execute(string sql, params object[] values) => manager.ExecuteNonQuery("user", "TestApp", "Pg", sql, values, null, null);

        /// <summary>The SQL text of the last LINQ statement that reached the server, without the comment line naming the caller.</summary>
        private string Sent() => sent.Last().Split('\n').Last();

        [Fact]
        public void WhereWithStringMethods()
        {
            using var context = new DataContext();
            var customers = context.GetTable<Customer>().Where(c => c.Name.StartsWith(prefix) && c.Name.Contains("et")).ToList();

            // StartsWith and Contains each become LIKE with an escape character; of the three
            // names only Beta contains et.
            Assert.Equal("SELECT \"t0\".\"id\",\"t0\".\"name\",\"t0\".\"city\" FROM \"sales\".\"customer\" \"t0\" WHERE (\"t0\".\"name\" LIKE :1 ESCAPE '\\' AND \"t0\".\"name\" LIKE :2 ESCAPE '\\')", Sent());
            Assert.Equal(new[] { ids[1] }, customers.Select(c => c.Id));
        }

        [Fact]
        public void OrderByWithTakeAndCount()
        {
            using var context = new DataContext();
            var orders = context.GetTable<SalesOrder>().Where(o => o.CustomerId == ids[0] || o.CustomerId == ids[1]).OrderByDescending(o => o.Amount).Take(2).ToList();

            // Take becomes TOP with a parameter, and the filter deleted_ = 0 is added for orders
            // but not for customers.
            Assert.Equal("SELECT TOP (:1) \"t0\".\"id\",\"t0\".\"customer_id\",\"t0\".\"amount\" FROM \"sales\".\"orders\" \"t0\" WHERE (((\"t0\".\"customer_id\" = :2) OR (\"t0\".\"customer_id\" = :3)) AND (\"t0\".\"deleted_\" = 0)) ORDER BY \"t0\".\"amount\" DESC", Sent());
            // Alpha and Beta own orders with amounts 50, 70 and 20; sorting descending and taking
            // two gives ids[4] (70), then ids[3] (50).
            Assert.Equal(new[] { ids[4], ids[3] }, orders.Select(o => o.Id));
            // Count with a predicate is sent as a separate COUNT(*) statement.
            Assert.Equal(3, context.GetTable<Customer>().Count(c => c.Name.StartsWith(prefix)));
            Assert.Equal("SELECT COUNT(*) AS \"value\" FROM \"sales\".\"customer\" \"t0\" WHERE \"t0\".\"name\" LIKE :1 ESCAPE '\\'", Sent());
        }

        [Fact]
        public void JoinThroughAReference()
        {
            using var context = new DataContext();
            var orders = context.GetTable<SalesOrder>().Where(o => o.Customer.City == "Chur" && o.Customer.Name.StartsWith(prefix)).ToList();

            // o.Customer becomes an INNER JOIN on customer_id = id, with the customer table as t1.
            Assert.Equal("SELECT \"t0\".\"id\",\"t0\".\"customer_id\",\"t0\".\"amount\" FROM \"sales\".\"orders\" \"t0\" INNER JOIN \"sales\".\"customer\" \"t1\" ON (\"t0\".\"customer_id\" = \"t1\".\"id\") WHERE (((\"t1\".\"city\" = :1) AND \"t1\".\"name\" LIKE :2 ESCAPE '\\') AND (\"t0\".\"deleted_\" = 0))", Sent());
            // Only Beta is in Chur, and its only order is ids[5].
            Assert.Equal(new[] { ids[5] }, orders.Select(o => o.Id));
            // Reading Customer on a loaded order resolves the reference to Beta.
            Assert.Equal(ids[1], orders[0].Customer.Id);
        }

        [Fact]
        public void ContainsOverALocalList()
        {
            using var context = new DataContext();
            // -1 matches no row, so the IN list has three parameters but only two results.
            var wanted = new List<long> { ids[3], ids[5], -1 };
            var orders = context.GetTable<SalesOrder>().Where(o => wanted.Contains(o.Id)).OrderBy(o => o.Id).ToList();

            Assert.Equal("SELECT \"t0\".\"id\",\"t0\".\"customer_id\",\"t0\".\"amount\" FROM \"sales\".\"orders\" \"t0\" WHERE (\"t0\".\"id\" IN (:1, :2, :3) AND (\"t0\".\"deleted_\" = 0)) ORDER BY \"t0\".\"id\" ASC", Sent());
            Assert.Equal(new[] { ids[3], ids[5] }, orders.Select(o => o.Id));
        }

        [Fact]
        public void LinqDeleteRemovesOnlyTheQueriedRows()
        {
            using var context = new DataContext();

            Assert.Equal(1, context.GetTable<Customer>().Where(c => c.Id == ids[2]).Delete());
            // A Delete on a query becomes a DELETE whose EXISTS subquery repeats the filter and is
            // tied to the target row by id.
            Assert.Equal("DELETE FROM \"sales\".\"customer\" FROM \"sales\".\"customer\" \"t0\" WHERE EXISTS(SELECT \"t1\".\"id\",\"t1\".\"name\",\"t1\".\"city\" FROM \"sales\".\"customer\" \"t1\" WHERE ((\"t1\".\"id\" = :1) AND (\"t1\".\"id\" = \"t0\".\"id\")))", Sent());
            // Gamma is gone and the other two remain.
            Assert.Equal(new[] { ids[0], ids[1] }, context.GetTable<Customer>().Where(c => c.Name.StartsWith(prefix)).OrderBy(c => c.Id).ToList().Select(c => c.Id));
            // The three customers with ids up to 3 are untouched.
            Assert.Equal(3, context.GetTable<Customer>().Count(c => c.Id <= 3));
        }

        /// <summary>Orders have a pseudo-delete column (App.config): a LINQ Delete marks the rows.</summary>
        [Fact]
        public void LinqDeleteMarksPseudoDeletedRows()
        {
            using var context = new DataContext();

            Assert.Equal(1, context.GetTable<SalesOrder>().Where(o => o.Id == ids[4]).Delete());
            // Because of the pseudo-delete column, the delete becomes an UPDATE that sets deleted_
            // to 1, and rows already marked are excluded both inside and outside the EXISTS.
            Assert.Equal("UPDATE \"t0\" SET \"t0\".\"deleted_\" = 1 FROM \"sales\".\"orders\" \"t0\" WHERE (EXISTS(SELECT \"t1\".\"id\",\"t1\".\"customer_id\",\"t1\".\"amount\" FROM \"sales\".\"orders\" \"t1\" WHERE (((\"t1\".\"id\" = :1) AND (\"t1\".\"id\" = \"t0\".\"id\")) AND (\"t1\".\"deleted_\" = 0))) AND (\"t0\".\"deleted_\" = 0))", Sent());
            // Only ids[4] of Alpha is marked.
            Assert.Equal(1L, manager.QueryScalar("user", "TestApp", "Pg", "select count(*) from sales.orders where deleted_ = 1 and customer_id in (:1, :2)", new object[] { ids[0], ids[1] }, null, null));
        }

        /// <summary>Hands each call on to the server and notes the SQL text of 002's statements in it.</summary>
        private sealed class Recorder : RealProxy
        {
            private readonly object target;
            private readonly List<string> sent;

            public Recorder(object target, List<string> sent) : base(typeof(IJaltaliaServerManager)) => (this.target, this.sent) = (target, sent);

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                sent.AddRange(call.Args.SelectMany(arg => arg as IEnumerable<QueryDataParameter> is { } queries ? queries.Select(query => query.SqlCommand) : new[] { arg as string })
                    .Where(text => text != null && text.StartsWith("/*#", StringComparison.Ordinal)));
                try
                {
                    // Runs the call on the real manager with the original arguments and returns
                    // the arguments again as the out arguments of the reply.
                    return new ReturnMessage(call.MethodBase.Invoke(target, call.Args), call.Args, call.ArgCount, call.LogicalCallContext, call);
                }
                catch (System.Reflection.TargetInvocationException error)
                {
                    // Unwraps the exception thrown by the manager from TargetInvocationException,
                    // so the caller sees its original type, such as a FaultException.
                    return new ReturnMessage(error.InnerException, call);
                }
            }
        }
    }
}
