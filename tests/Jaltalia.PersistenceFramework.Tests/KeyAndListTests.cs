using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class KeyAndListTests
    {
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
            MockDataAccess.Initialize();
            var list = DataContext.ReadOnly.GetList<Order>(EntityKey.Create("Listed"), Order.NameInfo);
            Assert.Empty(list);

            using (var context = new DataContext())
            {
                context.New<Order>(7L).Name = "Listed";
                context.Get<Order>(1L).Name = "Listed";
                context.Commit(true);
            }

            Assert.Equal(new[] { 1L, 7L }, list.Select(order => order.Id).OrderBy(id => id));
        }
    }
}
