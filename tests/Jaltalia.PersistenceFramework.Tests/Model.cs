using Jaltalia.PersistenceFramework.Validation;

namespace Jaltalia.PersistenceFramework.Tests.Model
{
    [Persistence(InMemoryDataAccess.Database, "dbo", "Book")]
    public sealed class BookData
    {
        public string Isbn;
        public string Title;
        public long? Pages;
        public string Available;
    }

    public sealed class Book : BusinessEntity<Book, BookData>, IMasterTransactionalEntity
    {
        public static readonly Properties<BookData>.StringMemberInfo IsbnInfo = new(nameof(Isbn), "Isbn", d => d.Isbn, (d, v) => d.Isbn = v);
        public static readonly Properties<BookData>.StringMemberInfo TitleInfo = new(nameof(Title), "Title", d => d.Title, (d, v) => d.Title = v);
        public static readonly Properties<BookData>.NullableLongMemberInfo PagesInfo = new(nameof(Pages), "Pages", d => d.Pages, (d, v) => d.Pages = v);

        public static readonly Properties<BookData>.StringBoolMemberInfo AvailableInfo = new(nameof(Available), "Available", d => d.Available, (d, v) => d.Available = v);

        public string Isbn { get => GetValue(IsbnInfo); set => SetValue(IsbnInfo, value); }
        public bool Available { get => GetValue(AvailableInfo); set => SetValue(AvailableInfo, value); }
        public string Title { get => GetValue(TitleInfo); set => SetValue(TitleInfo, value); }
        public long? Pages { get => GetValue(PagesInfo); set => SetValue(PagesInfo, value); }
    }

    [Persistence(InMemoryDataAccess.Database, "dbo", "Genre"), Setup]
    public sealed class GenreData
    {
        public string Code;
        public string Name;
    }

    /// <summary>A setup entity: the whole table is cached.</summary>
    public sealed class Genre : BusinessEntity<Genre, GenreData>, ISetupEntity
    {
        public static readonly Properties<GenreData>.StringMemberInfo CodeInfo = new(nameof(Code), "Code", d => d.Code, (d, v) => d.Code = v);
        public static readonly Properties<GenreData>.StringMemberInfo NameInfo = new(nameof(Name), "Name", d => d.Name, (d, v) => d.Name = v);

        public string Code { get => GetValue(CodeInfo); set => SetValue(CodeInfo, value); }
        public string Name { get => GetValue(NameInfo); set => SetValue(NameInfo, value); }
    }

    /// <summary>A book must have a title.</summary>
    [PropertyValidator(nameof(Book.Title), PropertyValidationActions.CommittingEntity)]
    public sealed class BookTitleValidator : IPropertyValidator<Book, string>
    {
        public Exception Validate(Book entity, string newValue) => string.IsNullOrEmpty(newValue) ? new ArgumentException("A book needs a title.") : null;
    }

    /// <summary>A book has pages.</summary>
    [EntityValidator(EntityValidationAction.CommittingEntity)]
    public sealed class BookValidator : IEntityValidator<Book>
    {
        public Exception Validate(Book entity) => entity.Pages <= 0 ? new ArgumentException("A book has pages.") : null;
    }

    public sealed class BookTrigger : Trigger<Book>
    {
        internal static readonly List<string> Inserted = new();

        protected override void OnInsert(Book newEntity) => Inserted.Add(newEntity.Isbn);
    }

    /// <summary>Plain object for the copy helpers.</summary>
    public sealed class BookDto
    {
        public string Isbn { get; set; }
        public string Title { get; set; }
        public long? Pages { get; set; }
    }
}
