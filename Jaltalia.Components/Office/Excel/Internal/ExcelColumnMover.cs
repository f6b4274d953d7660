/*
 * Removes a set of columns from a map of column index to column, and moves each later column left
 * under its new index.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Office.Excel.Internal
{
	internal static class ExcelColumnMover
	{
		internal static void RemoveColumns<TColumn>(IDictionary<int, TColumn> columns, ExcelColumnNumberHelper columnsToRemove) where TColumn : IExcelColumnSupport
		{
			// Every entry from the first removed index on is taken out of the map; each one is
			// then either removed or shifted and re-added, and earlier entries stay as they are.
			int firstColumnToRemove = columnsToRemove.First;
			List<TColumn> columnsToShift = (from item in columns
				where item.Key >= firstColumnToRemove
				select item.Value).ToList();
			columns.RemoveWhere((KeyValuePair<int, TColumn> item) => item.Key >= firstColumnToRemove);
			foreach (TColumn item2 in columnsToShift)
			{
				if (columnsToRemove.Contains(item2.ColumnIndex, out var shiftTo))
				{
					item2.Remove();
					continue;
				}
				item2.ShiftLeft(shiftTo);
				// All of these keys were removed beforehand, so Add does not meet the key of a
				// column that has not been shifted yet.
				columns.Add(item2.ColumnIndex, item2);
			}
		}
	}
}
