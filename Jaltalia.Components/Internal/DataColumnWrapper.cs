/*
 * Reads spreadsheet cells into one column of a DataRow: each wrapper ties a DataColumn to a cell
 * position in the row being read and converts the cell value to TProperty. Copying from one
 * DataRow to another is not supported, and equality and hashing rest on the column alone, so
 * wrappers for the same column are equal whatever their cell position or options.
 */
namespace Jaltalia.Internal
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using Jaltalia.Mapping;
    using Jaltalia.Office.Excel;

    [DebuggerDisplay("{DisplayName} ({MemberName})")]
    internal sealed partial class DataColumnWrapper<TProperty> : IPropertyWrapper<DataRow>, IEquatable<IPropertyWrapper<DataRow>>
    {
        private readonly DataColumn column;
        /// <summary>
        /// Taken from the column's ordinal in the attribute mapper constructor or given explicitly,
        /// so the cell position can differ from the column's place in the table.
        /// </summary>
        private readonly int columnIndex;
        private ExcelCellStyle cellStyle;

        public string MemberName => this.column.ColumnName;

        public string DisplayName => this.column.Caption;

        public PropertyMappingOptions Options { get; }

        public ExcelNumberFormat Format { get; }

        public string NumberFormatString { get; }

        public Func<string, string> ReviseStringValue { get; set; }

        // for attribute mapper only
        public DataColumnWrapper(DataColumn column, PropertyMappingOptions options)
        {
            this.column = column;
            this.columnIndex = column.Ordinal;
            this.Options = options;
        }

        // for cloning only
        private DataColumnWrapper(DataColumnWrapper<TProperty> source, int columnIndex)
        {
            this.column = source.column;
            this.columnIndex = columnIndex;
            this.Options = source.Options;
            this.Format = source.Format;
            this.NumberFormatString = source.NumberFormatString;
            this.ReviseStringValue = source.ReviseStringValue;
        }

        // for fluent mapper only
        public DataColumnWrapper(DataColumn column, int columnIndex, PropertyMappingOptions options, ExcelNumberFormat format, string numberFormatString)
        {
            this.column = column;
            this.columnIndex = columnIndex;
            this.Options = options;
            this.Format = format;
            this.NumberFormatString = numberFormatString;
        }

        public void Write(DataRow entity, DataRow row)
        {
            throw new NotSupportedException();
        }

        public void Write(ExcelRowReader row, DataRow entity)
        {
            // A row shorter than the index reads as empty: with 3 cells and index 5 the empty cell
            // is used and nothing is written.
            var excelCell = this.columnIndex < row.Cells.Count
                ? row.Cells[this.columnIndex]
                : ExcelCellReader.Empty;

            if (!excelCell.IsEmpty)
            {
                // Empty cells leave the field as it was.
                entity.SetField(this.column, excelCell.GetValue<TProperty>());
            }
        }

        public Type ColumnType => this.column.DataType;

        public IPropertyWrapper<DataRow> Clone(int newColumnIndex)
        {
            // Returns the same object when the index is unchanged; otherwise builds a wrapper with
            // the same column, options, formats and string reviser at the new index.
            return this.columnIndex == newColumnIndex
                ? this
                : new DataColumnWrapper<TProperty>(this, newColumnIndex);
        }

        public bool Equals(IPropertyWrapper<DataRow> other)
        {
            // Null or a different wrapper type gives false, because the cast yields null and its
            // null column is compared with this column.
            return (other as DataColumnWrapper<TProperty>)?.column == this.column;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IPropertyWrapper<DataRow>);
        }

        public override int GetHashCode()
        {
            return this.column.GetHashCode();
        }
    }
}
