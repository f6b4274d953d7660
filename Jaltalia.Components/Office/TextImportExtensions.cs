/*
 * Imports text into a typed collection or a DataTable by building an ExcelImport whose source is
 * set to ExcelImportSource.Text and running it against the target. The overloads differ only in
 * how columns are tied to members: by a list of member names or by PropertyMapping objects.
 */
namespace Jaltalia.Office
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    using Jaltalia.Mapping;
    using Jaltalia.Office.Excel;

    public static class TextImportExtensions
    {
        public static void ImportFromText<TItem>(this ICollection<TItem> items, string text, params string[] propertyNames)
            where TItem : class, new()
        {
            // The names array is checked here before the import is built; a params call that
            // passes no names gives an empty array, not null.
            if (propertyNames is null)
                throw new ArgumentNullException(nameof(propertyNames));

            ExcelImport import = new ExcelImport(new ExcelImportParameters { ImportSource = ExcelImportSource.Text, Text = text, MemberNames = propertyNames });
            import.Execute<TItem>(items);
        }

        public static void ImportFromText<TItem>(this ICollection<TItem> items, string text, IEnumerable<PropertyMapping> propertyMappings)
            where TItem : class, new()
        {
            ExcelImport import = new ExcelImport(new ExcelImportParameters { ImportSource = ExcelImportSource.Text, Text = text, PropertyMappings = propertyMappings });
            import.Execute<TItem>(items);
        }

        public static void ImportFromText(this DataTable table, string text, params string[] memberNames)
        {
            ExcelImport import = new ExcelImport(new ExcelImportParameters { ImportSource = ExcelImportSource.Text, Text = text, MemberNames = memberNames });
            import.Execute(table);
        }
    }
}
