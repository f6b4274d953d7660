/*
 * Translates LINQ queries on the entity tables into SQL text and parameters and checks both. Only
 * the first test also reads rows; the others compare text and parameter values. Sql keeps the last
 * line of the command text, and each test starts from fresh mock data.
 */
using Jaltalia.PersistenceFramework.Linq;
using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class LinqTests
    {
        public LinqTests() => MockDataAccess.Initialize();

        /// <summary>The SQL text of 002's MsSql stage, without the comment line naming the caller.</summary>
        private static string Sql(IQueryable query) => LinqQueryHelper.GetSqlCommand(query).Split('\n').Last();

        [Fact]
        public void QueryReturnsTheEntitiesOfItsContext()
        {
            using var context = new DataContext();
            var query = context.GetTable<Order>().OrderBy(order => order.Name);
            var orders = query.ToList();

            Assert.Equal("SELECT \"t0\".\"ID\",\"t0\".\"NAME\" FROM \"dbo\".\"Orders\" \"t0\" ORDER BY \"t0\".\"NAME\" ASC", Sql(query));
            Assert.Equal(new[] { "First", "Second" }, orders.Select(order => order.Name));
            // Query results are the context's own instances: the same object that Get returns for
            // key 1.
            Assert.Same(context.Get<Order>(1L), orders[0]);
        }

        /// <summary>The mock does not run SQL: these queries are checked for their text and parameters.</summary>
        [Fact]
        public void FilterAndProjectionAreTranslatedWithParameters()
        {
            using var context = new DataContext();
            var query = context.GetTable<Order>().Where(order => order.Id > 1).Select(order => new { order.Name });

            // The constant is sent as parameter :1 instead of being written into the SQL text.
            Assert.Equal("SELECT \"t0\".\"NAME\" AS \"Name\" FROM \"dbo\".\"Orders\" \"t0\" WHERE (\"t0\".\"ID\" > :1)", Sql(query));
            // Order.Id is a long, so the literal 1 reaches the parameter as 1L.
            Assert.Equal(1L, LinqQueryHelper.GetParameters(query).Values.Single());
        }

        [Fact]
        public void QueryInATenantsContextReadsTheTenantsLiveRowsOnly()
        {
            EntityBasedTenantManager.Initialize<Tenant>();
            using var context = new DataContext(1L);

            // The tenant context adds two filters the query never wrote: the pseudo-delete flag
            // must be 'N', and TENANT_ID must equal the context's tenant, 1.
            Assert.EndsWith("FROM \"dbo\".\"Articles\" \"t0\" WHERE ((\"t0\".\"DELETED_\" = 'N') AND (\"t0\".\"TENANT_ID\" = 1))", Sql(context.GetTable<Article>()));
        }

        [Fact]
        public void BooleanColumnIsComparedWithItsStoredValues()
        {
            using var context = new DataContext();
            var members = context.GetTable<Country>().Where(country => country.Member);
            var others = context.GetTable<Country>().Where(country => !country.Member);

            Assert.EndsWith("WHERE (\"t0\".\"MEMBER\" = :1)", Sql(members));
            // The bool property is stored in a string column: true is sent as "J", and false, for
            // the negated query, as "N".
            Assert.Equal("J", LinqQueryHelper.GetParameters(members).Values.Single());
            Assert.Equal("N", LinqQueryHelper.GetParameters(others).Values.Single());
        }
    }
}
