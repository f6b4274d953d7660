using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class LinqTests
    {
        public LinqTests() => _ = EntityTests.DataAccess;

        [Fact]
        public void QueryIsTranslatedToSqlWithParameters()
        {
            using var context = new DataContext();
            var result = context.GetTable<Book>().Where(book => book.Pages > 5).OrderBy(book => book.Title).ToList();

            Assert.Empty(result);
            var query = EntityTests.DataAccess.Queries.Last();
            Assert.Contains("Book", query.SqlCommand);
            Assert.Contains("Pages", query.SqlCommand);
            Assert.Contains("ORDER BY", query.SqlCommand);
            Assert.Contains(5L, query.Parameters.Select(p => Convert.ToInt64(p)));
        }
    }
}
