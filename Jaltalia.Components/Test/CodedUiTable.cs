/*
 * Holds a serializable table of named columns and rows of cell values, and answers lookups by row
 * position and column name. Column names resolve to positions through a lazily built dictionary,
 * and every name-based query, sort and value lookup goes through it. After deserialization or
 * sorting, each row gets a link back to its table and its current position. Where builds a
 * filtered table that shares this table's column list.
 */
using Jaltalia.Diagnostics;
using Jaltalia.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Jaltalia.Test
{
    [DataContract(Namespace = "http://jaltalia.example/Jaltalia/Test")]
    [DebuggerDisplay("{Columns.Count} x {Rows.Count}")]
    public sealed class CodedUiTable
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(CodedUiTable));
        /// <summary>
        /// Cache of column name to column position. It stays null until first read, and Where can
        /// pass it on to a new table.
        /// </summary>
        private IDictionary<string, int> columnsDictionary;

        public CodedUiTable()
        { }

        private CodedUiTable(IList<CodedUiColumn> columns, IDictionary<string, int> columnsDictionary, IEnumerable<CodedUiRow> rows)
        {
            Columns = columns;
            this.columnsDictionary = columnsDictionary;
            Rows.Add(rows);
        }

        [DataMember(IsRequired = true)]
        public IList<CodedUiColumn> Columns { get; private set; } = new List<CodedUiColumn>();

        [DataMember(IsRequired = true)]
        public IList<CodedUiRow> Rows { get; private set; } = new List<CodedUiRow>();

        /// <summary>
        /// Built from Columns on first access, so columns added later are not seen once it exists.
        /// </summary>
        private IDictionary<string, int> ColumnsDictionary
        {
            get
            {
                if (columnsDictionary == null)
                {
                    try
                    {
                        // ToDictionary throws ArgumentException when two columns share a name,
                        // which switches to the fallback below.
                        columnsDictionary = Columns.Select((column, index) => new KeyValuePair<string, int>(column.Name, index)).ToDictionary(item => item.Key, item => item.Value);
                    }
                    catch (ArgumentException exception)
                    {
                        var duplicates = new List<string>();
                        // Groups columns by name and keeps the lowest position per name, so for
                        // names A, B, A the entry for A is 0.
                        columnsDictionary = Columns.Select((column, index) => (column, index))
                                                    .GroupBy(item => item.column.Name)
                                                    .Select(item =>
                                                    {
                                                        if (item.Count() > 1)
                                                        {
                                                            duplicates.Add(item.Key);
                                                        }
                                                        return new KeyValuePair<string, int>(item.Key, item.OrderBy(x => x.index).First().index);
                                                    })
                                                    .ToDictionary(item => item.Key, item => item.Value);

                        // Logs the repeated names joined with ';' and keeps the partial dictionary
                        // rather than failing the lookup.
                        logger.Warn(duplicates.ToString(';'), exception);
                    }
                }
                return columnsDictionary;
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IsReadOnly { get; set; }


        /// <summary>
        /// Runs after the data contract serializer fills Rows, which links each row to this table
        /// and numbers rows from 0.
        /// </summary>
        [OnDeserialized]
        private void IndexRows(StreamingContext context = default)
        {
            var index = 0;
            foreach (var row in Rows)
            {
                row.Table = this;
                row.Index = index++;
            }
        }

        /// <summary>
        /// An unknown name makes the lookup throw before any row is moved.
        /// </summary>
        public void Sort(string columnName)
        {
            var columnIndex = GetColumnIndex(columnName);
            // OrderBy is stable, so rows with equal cell values keep their earlier relative order,
            // and Rows becomes a new list.
            Rows = Rows.OrderBy(row => row.Cells[columnIndex].Value).ToList();
            // Positions change after sorting, so each row's Index is renumbered to match.
            IndexRows();
        }

        public int GetColumnIndex(string columnName)
        {
            // The dictionary indexer throws KeyNotFoundException for a name that is not a column.
            return ColumnsDictionary[columnName];
        }

        public object this[int rowIndex, string columnName]
        {
            get
            {
                return Rows[rowIndex].Cells[GetColumnIndex(columnName)].Value;
            }
        }

        public TValue GetValue<TValue>(int rowIndex, string columnName)
        {
            return Rows[rowIndex].GetValue<TValue>(columnName);
        }

        /// <summary>
        /// Both column names resolve when the method is called, but rows are filtered only when the
        /// result is enumerated. Each cell in the filter column is cast to TFilter, and the cast
        /// fails on a value of another type.
        /// </summary>
        public IEnumerable<object> GetColumnValues<TFilter>(string whereColumnName, Func<TFilter, bool> filter, string resultColumnName)
        {
            var whereColumnIndex = GetColumnIndex(whereColumnName);
            var resultColumnIndex = GetColumnIndex(resultColumnName);
            return Rows
                   .Where(row => filter((TFilter)row.Cells[whereColumnIndex].Value))
                   .Select(row => row.Cells[resultColumnIndex].Value);
        }

        /// <summary>
        /// Returns the position of the first row that matches, so matches at 2 and 4 give 2, or -1
        /// when no row matches.
        /// </summary>
        public int GetRowIndex<TFilter>(string whereColumnName, Func<TFilter, bool> filter)
        {
            var whereColumnIndex = GetColumnIndex(whereColumnName);
            var match = Rows.Select((item, index) => (item, index)).FirstOrDefault(entry => filter((TFilter)entry.item.Cells[whereColumnIndex].Value));
            // An unmatched search yields the default tuple, whose null item means no row was
            // found.
            return match.item != null ? match.index : -1;
        }

        public override string ToString()
        {
            // A table with no columns falls back to the object's default text.
            if (Columns.Count <= 0)
            {
                return base.ToString();
            }

            // Produces the column names as a header line, then one line per row, such as "A, B"
            // then "1, 2".
            var result = StringBuilderCache.Acquire(360);
            foreach (var column in Columns)
            {
                if (result.Length > 0)
                {
                    result.Append(", ");
                }
                result.Append(column.Name);
            }
            foreach (var row in Rows)
            {
                result.AppendLine();
                for (var index = 0; index < Columns.Count; index++)
                {
                    if (index > 0)
                    {
                        result.Append(", ");
                    }
                    result.Append(row.Cells[index].Value);
                }
            }
            return StringBuilderCache.GetStringAndRelease(result);
        }

        public CodedUiTable Where(Func<CodedUiRow, bool> predicate)
        {
            var rows = Rows.Where(predicate);
            // The new table gets the same Columns list instance and the cached dictionary as it
            // stands, which may still be null.
            return new CodedUiTable(Columns, columnsDictionary, rows);
        }
    }
}
