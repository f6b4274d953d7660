using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework.Tests.Model;
using Xunit;

// The framework's caches and configuration are static: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaltalia.PersistenceFramework.Tests
{
    public sealed class EntityTests
    {
        internal static readonly InMemoryDataAccess DataAccess = CreateDataAccess();

        private static InMemoryDataAccess CreateDataAccess()
        {
            var dataAccess = new InMemoryDataAccess();
            dataAccess.AddTable("dbo", "Book", 1, ("Isbn", typeof(string)), ("Title", typeof(string)), ("Pages", typeof(long)), ("Available", typeof(string)));
            var rows = dataAccess.Rows("dbo", "Book");
            rows.Add(new Dictionary<string, string> { ["Isbn"] = "111", ["Title"] = "Known", ["Pages"] = "10" });
            rows.Add(new Dictionary<string, string> { ["Isbn"] = "333", ["Title"] = "Other", ["Pages"] = "30" });
            dataAccess.AddTable("dbo", "Genre", 1, ("Code", typeof(string)), ("Name", typeof(string)));
            dataAccess.Rows("dbo", "Genre").Add(new Dictionary<string, string> { ["Code"] = "F", ["Name"] = "Fiction" });
            dataAccess.Rows("dbo", "Genre").Add(new Dictionary<string, string> { ["Code"] = "P", ["Name"] = "Poetry" });
            FrameworkConfig.Initialize(dataAccess, new ZeroClientLockManager(), TimeSpan.Zero);
            return dataAccess;
        }

        public EntityTests() => _ = DataAccess;

        private static IEnumerable<UpdateObject> Sent(UpdateKind kind) =>
            DataAccess.Updates.SelectMany(db => db.Tables).SelectMany(t => t.Objects).Where(o => o.UpdateKind == kind);

        [Fact]
        public void EntityDefinitionIsInspected()
        {
            var helper = QueryHelper.GetHelper(typeof(Book));

            Assert.Equal(new[] { "Isbn" }, helper.PrimaryKeyFields.Select(field => field.DbFieldName));
            Assert.Equal(new[] { "Isbn", "Title", "Pages", "Available" }, helper.DatabaseFields.Select(field => field.DbFieldName));
            Assert.Equal("Book", helper.TableIdentifier.TableName);
        }

        [Fact]
        public void SetupEntitiesAreListedFromTheCache()
        {
            using var context = new DataContext();
            var genres = context.GetList<Genre>();

            Assert.Equal(new[] { "Fiction", "Poetry" }, genres.Select(genre => genre.Name).OrderBy(name => name));
            Assert.Equal("Poetry", DataContext.ReadOnly.Get<Genre>("P").Name);
        }

        [Fact]
        public void DeletedEntityIsCommittedAsDelete()
        {
            using (var context = new DataContext())
            {
                var book = context.New<Book>("888");
                book.Title = "Short lived";
                book.Pages = 1;
                context.Commit(true);
            }

            using (var context = new DataContext())
            {
                context.Get<Book>("888").Delete();
                context.Commit(true);
            }

            Assert.Contains(Sent(UpdateKind.Delete), o => o.Columns.Any(c => c.Name == "Isbn" && Equals(c.OldValue ?? c.Value, "888")));
            Assert.DoesNotContain(DataAccess.Rows("dbo", "Book"), row => row["Isbn"] == "888");
        }

        [Fact]
        public void SavePointRollbackKeepsEarlierChanges()
        {
            using var context = new DataContext();
            var book = context.Get<Book>("111");
            book.Pages = 11;
            var savePoint = context.CreateSavePoint();
            book.Title = "Later";
            context.Rollback(savePoint);

            Assert.Equal(("Known", 11L), (book.Title, book.Pages));
        }

        [Fact]
        public void NewEntityIsCommittedAsInsertAndTriggerFires()
        {
            using var context = new DataContext();
            var book = context.New<Book>("222");
            book.Title = "New";
            book.Pages = 5;
            context.Commit(true);

            Assert.Contains(Sent(UpdateKind.Insert), o => o.Columns.Any(c => c.Name == "Title" && Equals(c.NewValue ?? c.Value, "New")));
            Assert.Contains("222", BookTrigger.Inserted);
            Assert.Contains(DataAccess.Rows("dbo", "Book"), row => row["Isbn"] == "222");
        }

        [Fact]
        public void StoredEntityIsLoadedChangedAndUpdated()
        {
            using var context = new DataContext();
            var book = context.Get<Book>("333");
            Assert.Equal("Other", book.Title);
            Assert.Equal(30L, book.Pages);

            book.Title = "Changed";
            context.Commit(true);

            Assert.Contains(Sent(UpdateKind.Update), o => o.Columns.Any(c => c.Name == "Title" && Equals(c.NewValue ?? c.Value, "Changed")));
            using var other = new DataContext();
            Assert.Equal("Changed", other.Get<Book>("333").Title);
        }

        [Fact]
        public void RollbackRestoresTheStoredValues()
        {
            using var context = new DataContext();
            var book = context.Get<Book>("111");
            book.Title = "Draft";
            context.Rollback();

            Assert.Equal("Known", book.Title);
        }

        [Fact]
        public void PropertyValidatorStopsTheCommit()
        {
            using var context = new DataContext();
            var book = context.New<Book>("444");
            book.Pages = 1;
            var exception = Assert.ThrowsAny<Exception>(() => context.Commit(true));

            Assert.Contains("A book needs a title.", exception.ToString());
            Assert.DoesNotContain(DataAccess.Rows("dbo", "Book"), row => row["Isbn"] == "444");
        }

        [Fact]
        public void EntityValidatorStopsTheCommit()
        {
            using var context = new DataContext();
            var book = context.New<Book>("555");
            book.Title = "No pages";
            book.Pages = 0;

            Assert.False(context.TryValidate(out var errors));
            Assert.Contains("A book has pages.", string.Join(" ", errors.SelectMany(e => e.Value.Values).SelectMany(l => l).Select(e => e.ToString())));
        }

        [Fact]
        public void ReadOnlyContextRefusesChanges()
        {
            var book = DataContext.ReadOnly.Get<Book>("111");

            Assert.ThrowsAny<Exception>(() => book.Title = "Changed");
            Assert.Equal("Known", book.Title);
        }

        [Fact]
        public void NewEntityWithAStoredKeyIsRefused()
        {
            using var context = new DataContext();
            _ = context.Get<Book>("111");

            Assert.ThrowsAny<Exception>(() => context.New<Book>("111"));
        }

        [Fact]
        public void CopyHelpersCopyBetweenEntityAndObject()
        {
            using var context = new DataContext();
            var book = context.Get<Book>("111");
            var dto = book.ConvertTo<BookDto>();
            Assert.Equal(("111", "Known", 10L), (dto.Isbn, dto.Title, dto.Pages));

            var draft = context.New<Book>("666");
            draft.CopyPropertiesFrom(new BookDto { Title = "Copied", Pages = 7 }, CopyPropertiesOptions.None, new[] { nameof(BookDto.Isbn) });
            Assert.Equal(("666", "Copied", 7L), (draft.Isbn, draft.Title, draft.Pages));
        }
    }
}
