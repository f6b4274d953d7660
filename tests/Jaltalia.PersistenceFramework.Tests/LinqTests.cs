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

        [Fact]
        public void ProjectionSelectsOnlyItsColumns()
        {
            using var context = new DataContext();
            var titles = context.GetTable<Book>().Where(book => book.Isbn != "x").Select(book => new { book.Title, book.Pages }).ToList();

            Assert.Empty(titles);
            var sql = EntityTests.DataAccess.Queries.Last().SqlCommand;
            Assert.Contains("\"t0\".\"Title\"", sql);
            Assert.DoesNotContain("\"Available\"", sql);
        }

        [Fact]
        public void BooleanColumnIsComparedWithItsStoredValues()
        {
            using var context = new DataContext();
            _ = context.GetTable<Book>().Where(book => book.Available).ToList();
            var available = EntityTests.DataAccess.Queries.Last();
            _ = context.GetTable<Book>().Where(book => !book.Available).ToList();
            var notAvailable = EntityTests.DataAccess.Queries.Last();

            Assert.Contains("\"Available\" = :1", available.SqlCommand);
            Assert.Equal("J", available.Parameters.Single());
            Assert.Equal("N", notAvailable.Parameters.Single());
        }
    }
}
