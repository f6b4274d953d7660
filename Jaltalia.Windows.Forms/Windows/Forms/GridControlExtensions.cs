using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using Jaltalia.Diagnostics;

namespace Jaltalia.Windows.Forms
{
	/// <summary>Provides additional <see cref="GridControl"/> methods.</summary>
	public static class GridControlExtensions
	{
		const string XlsExtension = ".xls";
		const string XlsxExtension = ".xlsx";
		static readonly object syncRoot = new object();

		static string ExportCore(bool openAfterExport, string extension, Action<string> exportAction)
		{
			string filename;
			// The lock covers both choosing the filename and writing the file, so two exports
			// cannot claim the same name; opening the file happens outside the lock.
			lock (syncRoot)
			{
				filename = EnvironmentHelper.GetFilenameForExport(extension);
				exportAction.Invoke(filename);
			}
			if (openAfterExport)
			{
				ShellHelper.OpenFile(filename);
			}
			return filename;
		}

		/// <summary>Gets all grid columns of the grid.</summary>
		/// <param name="grid">The grid to get the columns from.</param>
		/// <returns>All columns of the grid.</returns>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="grid"/> is null.</exception>
		public static IEnumerable<GridColumn> GetColumns(this GridControl grid)
		{
			if (grid == null) throw new ArgumentNullException(nameof(grid));
			// The cast throws when MainView is not a GridView.
			return ((GridView)grid.MainView).Columns.Cast<GridColumn>();
		}

        /// <summary>Enables tabbing and shift tabbing out of the grid from the first and last cells.</summary>
        /// <remarks>
        /// This method can only be called once per grid. Call multiple times will have no effect.
        /// This method should be called from the grids designer code section this.gridViewXY.ProcessGridKey += ..
        /// </remarks>
        /// <param name="grid">The grid to enable dynamic tabbing out from.</param>
        public static void EnableDynamicTabKeyLeave(this GridControl grid)
		{
			if (grid == null) throw new ArgumentNullException(nameof(grid));

			// Removing the handler first keeps repeated calls from attaching it twice.
			grid.ProcessGridKey -= ProcessGridKey;
			grid.ProcessGridKey += ProcessGridKey;
		}

		static void ProcessGridKey(object sender, KeyEventArgs e)
		{
			// A key press already suppressed by another handler is left alone.
			if (e.SuppressKeyPress)
			{
				return;
			}

			// Enter without modifiers counts as Tab forward; Shift+Tab is the only backward key.
			bool tryToTabForward = (e.KeyCode == Keys.Tab || e.KeyCode == Keys.Return) && e.Modifiers == Keys.None;
			bool tryToTabBackward = e.KeyCode == Keys.Tab && e.Modifiers == Keys.Shift;

			if (!tryToTabBackward && !tryToTabForward)
			{
				return;
			}
			var gridControl = sender as GridControl;
			if (gridControl == null || gridControl.Parent == null)
			{
				return;
			}

			var view = gridControl.FocusedView as ColumnView;
			if (view == null)
			{
				return;
			}
			var column = view.FocusedColumn;
			if (column == null)
			{
				return;
			}

			// editing session may end and cause SuppressKeyPress=false on last row
			if ((tryToTabBackward && view.IsFirstRow && IsFirstFocusableColumnOrBefore(column)) ||
					(tryToTabForward && view.IsLastRow && IsLastFocusableColumnOrBehind(column)))
			{
				if (view.IsEditing)
				{
					// This is a dirty hack to fix a bug in DevExpress, where the
					// popup window is not removed if the editor is closed while it is active
					// e.g. when clicking into another control.
					view.ClosePopup();
					// The popup is closed before the editor; the reverse order leaves the popup
					// window behind.
					view.CloseEditor();
				}
				// Focus moves to the next or previous tab stop in the parent, wrapping around and
				// including nested controls.
				gridControl.Parent.SelectNextControl(gridControl, tryToTabForward, true, true, true);
				e.Handled = true;
				return;
			}

			// This is a dirty hack to fix a bug in DevExpress, where a newly
			// visible column doesn't get its AllowFocus-attribute correctly applied.
			// By resetting this attribute after a visibility change the correct behavior of
			// these attributes are re-evaluated and applied.
			if (!IsAccessible(column) && column.OptionsColumn.AllowFocus)
			{
				// triggers XtraGrid.Columns.GridColumnOptions.Changed()
				column.OptionsColumn.AllowFocus = false;
				// Toggling the option forces the grid to re-evaluate it for a column that is not
				// accessible but still allows focus.
				column.OptionsColumn.AllowFocus = true;
			}
		}

		static bool IsFirstFocusableColumnOrBefore(GridColumn gridColumn)
		{
			return HasNoMatchingColumns(gridColumn, column => column.VisibleIndex < gridColumn.VisibleIndex);
		}

		static bool IsLastFocusableColumnOrBehind(GridColumn gridColumn)
		{
			return HasNoMatchingColumns(gridColumn, column => column.VisibleIndex > gridColumn.VisibleIndex);
		}

		static bool HasNoMatchingColumns(GridColumn gridColumn, Func<GridColumn, bool> isRelevantColumn)
		{
			// True when no visible column on the relevant side is accessible; for example, with
			// visible indexes 0 to 3 and index 3 not a tab stop, column 2 counts as the last.
			return !gridColumn.View.VisibleColumns.OfType<GridColumn>().Where(isRelevantColumn).Any(IsAccessible);
		}

		static bool IsAccessible(GridColumn column)
		{
			// A column counts as accessible only when it both allows focus and is a tab stop.
			return column.OptionsColumn.AllowFocus && column.OptionsColumn.TabStop;
		}
	}
}
