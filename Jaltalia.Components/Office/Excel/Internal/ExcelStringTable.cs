/*
 * Builds the shared string table for a workbook being written. Each distinct string gets the next
 * index in insertion order, a SharedStringItem is appended to the XML, and the index text is
 * returned for the cell to store. GetString looks an index back up in the in-memory list, not in
 * the XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using DocumentFormat.OpenXml.Spreadsheet;
using Jaltalia.Serialization;

namespace Jaltalia.Office.Excel.Internal
{
    using Text = DocumentFormat.OpenXml.Spreadsheet.Text;
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    internal sealed class ExcelStringTable
    {
        private readonly SharedStringTable stringTable;

        /// <summary>
        /// Used by the debugger display only.
        /// </summary>
        private int Count => indexMap.Count;

        private readonly Dictionary<string, int> indexMap = new Dictionary<string, int>();
        private readonly List<string> strings = new List<string>();

        internal ExcelStringTable(SharedStringTable stringTable)
        {
            this.stringTable = stringTable;
        }

        internal string GetIndex(string value)
        {
            // A repeated value returns its existing index and leaves the XML alone. For example,
            // adding "a" then "a" again returns "0" both times.
            if (!indexMap.TryGetValue(value, out int index))
            {
                // Text longer than a cell can hold is refused before anything is added, so the
                // map, list and XML stay in step.
                if (value.Length > ExcelFileWriter.MaxCellStringLength) throw new InvalidOperationException(ComponentErrors.ExcelCellTooLong);
                indexMap.Add(value, index = indexMap.Count);

                strings.Add(value);

                var item = new SharedStringItem(new Text(value));
                stringTable.Append(item);
                // Every appended item is unique, so the total and unique counts both equal the
                // number of items: after the first string they are 1.
                stringTable.UniqueCount = stringTable.Count = (uint)(index + 1);
            }

            return index.ToString(CultureInfo.InvariantCulture);
        }

        internal string GetString(string index)
        {
            var i = StringConvert.ToValue<int>(index);

            // An index that is negative or past the end gives an empty string instead of throwing.
            if (i < 0 || i >= strings.Count) return string.Empty;

            return strings[i];
        }
    }
}
