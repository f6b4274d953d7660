using System.ServiceModel;
using Jaltalia.Data.Server;
using Jaltalia.ServiceModel;
using Xunit;

namespace Jaltalia.DataServer.Tests
{
    /// <summary>
    /// Cancel of a running query against database Pg of App.config. The server runs in-process because Mono's
    /// self-hosted basicHttpBinding endpoint answers one request at a time: over WCF the cancel would wait for the query.
    /// </summary>
    public class CancelTests
    {
        private const string App = "TestApp", Db = "Pg";
        private readonly JaltaliaServerManager manager = new JaltaliaServerManager();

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
    }
}
