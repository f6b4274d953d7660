using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using Jaltalia.Reflection;

namespace Jaltalia.Windows.Forms
{
    /// <summary>Provides additional <see cref="Control"/> methods.</summary>
    public static class ControlExtensions
    {
        static readonly Action<Control, string, object> setPropertyValue = (control, propertyName, value) => ReflectionExtensions.SetPropertyValue(control, propertyName, value);

        /// <summary>Sets the property with the specified <paramref name="propertyName" /> of <paramref name="control" />. Thread safe.</summary>
        /// <param name="control">The control that has the property defined in <paramref name="propertyName" />. Cannot be null.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The value.</param>
        public static void SetProperty(this Control control, string propertyName, object value)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));

            // A control whose handle has not been created yet skips the
            // update silently instead of failing in Invoke.
            if (!control.IsHandleCreated)
            {
                return;
            }

            // Invoke runs the setter on the control's UI thread and blocks until it finishes,
            // which is what makes this callable from other threads.
            control.Invoke(setPropertyValue, new[] { control, propertyName, value });
        }

        /// <summary>Makes all focused grids and trees post any pending edit.</summary>
        /// <param name="control">The form to process.</param>
        public static void TryPostPendingEdits(this ContainerControl control)
        {
            // FirstOrDefault ends the query after the first focused grid, so at most one grid
            // posts its editor; the result is discarded.
            var _ = control.GetControlsOfType<GridControl>()
                .Where(grid => grid.IsFocused && grid.FocusedView != null)
                .Select(grid => grid.FocusedView.PostEditor())
                .FirstOrDefault();
            // Only the first tree list that has focus posts its editor.
            control.GetControlsOfType<TreeList>().Where(grid => grid.HasFocus).FirstOrDefault()?.PostEditor();
        }

        /// <summary>Cancels all pending edits.</summary>
        /// <param name="control">The from to checkin for grids and tree lists.</param>
        /// <param name="bindingSource">The binding source for which any pending edits should be canceled. Passing null will return effect to all grids and tree nodes found in the form.</param>
        public static void TryCancelPendingEdits(this ContainerControl control, BindingSource bindingSource = null)
        {
            // Every view of every grid is checked, not just the main view; only views in an
            // editing session are closed, and their pending values are discarded.
            foreach (var view in control.GetControlsOfType<GridControl>()
                    .SelectMany(grid => grid.Views.OfType<BaseView>())
                    .Where(view => view.IsEditing && view.IsConnectedTo(bindingSource)))
            {
                view.HideEditor();
            }
            // Tree lists are not filtered by editing state; HideEditor is called on every
            // connected tree.
            foreach (var tree in control.GetControlsOfType<TreeList>().Where(tree => tree.IsConnectedTo(bindingSource)))
            {
                tree.HideEditor();
            }
        }
        /// <summary>Refreshes all grids.</summary>
        /// <param name="control">The form/control to refresh.</param>
        public static void TryRefreshGrids(this ContainerControl control)
        {
            // Grids and trees without a DataSource are skipped.
            foreach (var grid in control.GetControlsOfType<GridControl>().Where(item => item.DataSource != null))
            {
                grid.RefreshDataSource();
            }
            foreach (var tree in control.GetControlsOfType<TreeList>().Where(item => item.DataSource != null))
            {
                tree.RefreshDataSource();
            }
        }

        /// <summary>Removes all new rows from any found grid that are bound to the specified <paramref name="bindingSource"/>.</summary>
        /// <param name="control">The form to process.</param>
        /// <param name="bindingSource">All grids bound to this binding source will have their empty rows removed.</param>
        public static void RemoveEmptyRows(this ContainerControl control, BindingSource bindingSource)
        {
            // Only ColumnView views are processed, because the empty-row removal applies to them.
            foreach (var view in control.GetControlsOfType<GridControl>().SelectMany(grid => grid.Views.OfType<ColumnView>()).Where(view => view.IsConnectedTo(bindingSource)))
            {
                view.RemoveEmptyRows();
            }
        }

        static bool IsConnectedTo(this BaseView view, BindingSource bindingSource)
        {
            return IsConnectedTo(view?.DataSource, bindingSource);
        }

        static bool IsConnectedTo(this TreeList treeList, BindingSource bindingSource)
        {
            return IsConnectedTo(treeList?.DataSource, bindingSource);
        }

        static bool IsConnectedTo(object dataSource, BindingSource bindingSource)
        {
            // A null binding source means no filter, so every view and tree counts as connected.
            if (bindingSource == null)
            {
                return true;
            }
            if (dataSource == bindingSource)
            {
                return true;
            }
            // A proxy is connected when it wraps the given binding source; any other data source
            // type does not match.
            return (dataSource as BindingSourceProxy)?.ConnectedBindingSource == bindingSource;
        }
    }
}
