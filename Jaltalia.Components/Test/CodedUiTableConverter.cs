/*
 * Converts an ADO.NET DataTable into a CodedUiTable. Each column keeps its name, caption and
 * read-only flag, and each row's item array becomes a row with its position as Index.
 */
using System.Linq;

namespace Jaltalia.Test
{
    public static class CodedUiTableConverter
    {
        public static CodedUiTable ToCodedUiTable(this System.Data.DataTable table)
        {
            // A null table is rejected before anything is built.
            JaltaliaAssert.EnsureNotNull(table, nameof(table));

            var codedUiTable = new CodedUiTable();
            codedUiTable.Columns.Add(table.Columns
                                                .OfType<System.Data.DataColumn>()
                                                .Select(column => new CodedUiColumn(column.ColumnName,
                                                         column.Caption,
                                                         column.ReadOnly)));

            codedUiTable.Rows.Add(table.Rows
                                           .OfType<System.Data.DataRow>()
                                           .Select((row, index) => new CodedUiRow(row.ItemArray, codedUiTable) { Index = index }));

            return codedUiTable;
        }
    }
}
