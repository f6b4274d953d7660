/*
 * A metadata table with a fixed mock identifier, whose columns are made from plain names.
 */
using System.Linq;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Mocks.Data
{
    public sealed class MetaTableMock : MetaTable
    {
        internal MetaTableMock()
        {
            Identifier = new TableIdentifier("Mock", "Schema", "Table");
        }

        internal void Add(params string[] columnNames)
        {
            // The column list is replaced, not appended to, so a second call keeps only the names
            // passed in that call.
            InternalColumns = columnNames.Select<string, MetaColumn>(name => new MetaColumnMock(name)).ToList();
        }
    }
}
