using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class EntityTests
    {
        internal static readonly InMemoryDataAccess DataAccess = CreateDataAccess();

        private static InMemoryDataAccess CreateDataAccess()
        {
            var dataAccess = new InMemoryDataAccess();
            dataAccess.AddTable("dbo", "Book", 1, ("Isbn", typeof(string)), ("Title", typeof(string)), ("Pages", typeof(long)));
            dataAccess.Rows("dbo", "Book").Add(new Dictionary<string, string> { ["Isbn"] = "111", ["Title"] = "Known", ["Pages"] = "10" });
            FrameworkConfig.Initialize(dataAccess, new ZeroClientLockManager(), TimeSpan.Zero);
            return dataAccess;
        }

        [Fact]
        public void NewEntityIsCommittedAsInsert()
        {
            _ = DataAccess;
            using var context = new DataContext();
            var book = context.New<Book>("222");
            book.Title = "New";
            book.Pages = 5;
            context.Commit(true);

            var insert = DataAccess.Updates.SelectMany(db => db.Tables).SelectMany(t => t.Objects).Last(o => o.UpdateKind == UpdateKind.Insert);
            Assert.Contains(insert.Columns, c => c.Name == "Title" && Equals(c.NewValue ?? c.Value, "New"));
            Assert.Contains("222", BookTrigger.Inserted);
        }
    }
}
