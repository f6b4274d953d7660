using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class KeyAndListTests
    {
        public KeyAndListTests() => _ = EntityTests.DataAccess;

        [Fact]
        public void StringKeysCompareByTheirCaseRule()
        {
            Assert.Equal(EntityKey.Create("Abc", ignoreCase: true), EntityKey.Create("aBC", ignoreCase: true));
            Assert.NotEqual(EntityKey.Create("Abc"), EntityKey.Create("aBC"));
            Assert.NotEqual(EntityKey.Create("Abc", ignoreCase: true), EntityKey.Create("Abc"));
        }

        [Fact]
        public void CompositeKeysCompareByTheirParts()
        {
            var key = EntityKey.Create("A") + 2L;

            Assert.Equal(EntityKey.Create("A").Add(2L), key);
            Assert.True((EntityKey.Create("A") + 1L).CompareTo(key) < 0);
            Assert.Equal(EntityKey.Create("A"), key.StripKey());
        }

        [Fact]
        public void ListByFieldFollowsCommittedChanges()
        {
            var list = DataContext.ReadOnly.GetList<Book>(EntityKey.Create("Listed"), Book.TitleInfo);
            Assert.Empty(list);

            using (var context = new DataContext())
            {
                var book = context.New<Book>("777");
                book.Title = "Listed";
                book.Pages = 3;
                context.Commit(true);
            }

            Assert.Equal(new[] { "777" }, list.Select(book => book.Isbn));
        }
    }
}
