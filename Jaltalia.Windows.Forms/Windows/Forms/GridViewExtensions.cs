/*
 * Extension helpers for DevExpress grid views that expand every master row, swap the context menu
 * over read-only cells for a copy menu, close an active popup editor, refresh the grid when null
 * rows appear, save and restore layouts through a PropertyBag, and draw group rows with only their
 * value text. The cell-copy path walks a container's fields by reflection, recurses into nested
 * user controls, and defers user control proxies until their handle is created. It skips any view
 * whose PopupMenuShowing event already has a handler, checked through the view's Events list with
 * a key read once by reflection. Layouts are stored as byte arrays under an enum key and read back
 * from the same key.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid.Views.Base;
using Jaltalia.Reflection;
using Jaltalia.Collections.Generic;
using Jaltalia.Windows.Forms.Internal;
using Jaltalia.Windows.Forms.ComponentModel;
using System.Linq;

namespace Jaltalia.Windows.Forms
{
    public static class GridViewExtensions
    {
        #region ExpandAllRows

        /// <summary>
        /// Wraps all expansions in one BeginUpdate/EndUpdate pair so the view redraws once; the
        /// finally block makes sure EndUpdate runs even if an expansion throws.
        /// </summary>
        public static void ExpandAllRows(this GridView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            view.BeginUpdate();
            try
            {
                // The count is read once before the loop, so with 3 data rows the loop expands
                // indices 0, 1 and 2.
                for (int i = 0, n = view.DataRowCount; i < n; ++i)
                {
                    view.SetMasterRowExpanded(i, true);
                }
            }
            finally
            {
                view.EndUpdate();
            }
        }

        #endregion //ExpandAllRows

        #region EnableCellCopyByContextMenu

        /// <summary>
        /// Key for looking up PopupMenuShowing handlers in a GridView's EventHandlerList, read by
        /// reflection from the field "onPopupMenuShowing" when this class is first used.
        /// </summary>
        private static readonly object gridViewOnPopupMenuShowing
            = typeof(GridView).GetFieldValue<object>("onPopupMenuShowing");

        /// <summary>
        /// Each call starts with an empty visited set, which the recursive walk shares.
        /// </summary>
        public static void EnableCellCopyByContextMenu(IComponent container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            EnableCellCopyByContextMenuCore(container, new HashSet<IComponent>());
        }

        private static void EnableCellCopyByContextMenuCore(IComponent container, ISet<IComponent> items)
        {
            // Add returns false for a container already visited, which stops the walk from looping
            // when fields refer back to an earlier container.
            if (items.Add(container) == false)
                return;

            const bool nonPublic = true;

            // Private fields are included, so designer-generated grid views are found too.
            foreach (FieldInfo fieldInfo in container.GetType().GetFieldInfos(typeof(GridView), nonPublic))
            {
                if (!(fieldInfo.GetValue(container) is GridView gridView))
                    continue;

                // A view that already has its own PopupMenuShowing handler keeps its menu logic
                // untouched.
                if (HasPopupMenuShowingEventHandler(gridView) == true)
                    continue; //GridView has been initialized and it has PopupMenuShowingEventHandler

                EnableCellCopyByContextMenu(gridView);
            }

            foreach (FieldInfo fieldInfo in container.GetType().GetFieldInfos(typeof(UserControl), nonPublic))
            {
                if (fieldInfo.GetValue(container) is IComponent userControl)
                    EnableCellCopyByContextMenuCore(userControl, items);
            }

            foreach (FieldInfo fieldInfo in container.GetType().GetFieldInfos(typeof(UserControlProxy), nonPublic))
            {
                if (fieldInfo.GetValue(container) is UserControlProxy userControlProxy)
                {
                    // The proxy's user control is fetched only when its handle is created, not
                    // during this walk.
                    userControlProxy.HandleCreated += HandleUserControlProxyHandleCreated;
                }
            }
        }

        private static void HandleUserControlProxyHandleCreated(object sender, EventArgs e)
        {
            if (!(sender is UserControlProxy userControlProxy)) return;
            // Unsubscribing first means each proxy triggers the walk only once.
            userControlProxy.HandleCreated -= HandleUserControlProxyHandleCreated;
            // Goes through the public overload, so this user control is walked with a new visited
            // set.
            EnableCellCopyByContextMenu(userControlProxy.GetUserControl<UserControl>());
        }

        /// <summary>
        /// Reads the view's Events property by reflection; a non-null entry under the key means at
        /// least one handler is attached.
        /// </summary>
        private static bool HasPopupMenuShowingEventHandler(this GridView gridView)
        {
            var eventHandlerList = gridView.GetPropertyValue<EventHandlerList>("Events");
            return eventHandlerList[gridViewOnPopupMenuShowing] != null;
        }

        public static void EnableCellCopyByContextMenu(this GridView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            // Removing before adding leaves exactly one subscription, so repeated calls never show
            // the copy menu twice.
            view.PopupMenuShowing -= HandlePopupMenuShowingForCellCopyByContextMenu;
            view.PopupMenuShowing += HandlePopupMenuShowingForCellCopyByContextMenu;
        }

        private static void HandlePopupMenuShowingForCellCopyByContextMenu(object sender, PopupMenuShowingEventArgs e)
        {
            var view = (GridView)sender;

            // Because && binds tighter than ||, a cell counts as editable only when both the
            // column and the view allow edits; for example, AllowEdit true with Editable false
            // counts as read-only and gets the copy menu.
            if (!e.Allow || !e.HitInfo.InRowCell || view.FocusedColumn == null
                || view.FocusedColumn.OptionsColumn.AllowEdit && view.OptionsBehavior.Editable)
                return;

            // Uses the focused row and column rather than the clicked cell, and takes the
            // formatted display text.
            var text = view.GetRowCellDisplayText(view.FocusedRowHandle, view.FocusedColumn);
            if (text.IsNullOrWhiteSpace())
                return;

            // Clearing Allow suppresses the grid's default menu so only the copy menu appears.
            e.Allow = false;
            CellCopyHelper.ShowContextMenu(text);
        }

        #endregion //EnableCellCopyByContextMenu

        #region ClosePopup

        /// <summary>
        /// Acts only when the active editor is a popup editor: a lookup popup form gets its
        /// EnterValue member invoked by name with no arguments, and any other popup is closed with
        /// ClosePopup.
        /// </summary>
        public static void ClosePopup(this BaseView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            var editor = view.ActiveEditor;
            if (editor is DevExpress.XtraEditors.PopupBaseEdit popupBaseEdit)
            {
                var form = popupBaseEdit.GetPropertyValueOrDefault<DevExpress.XtraEditors.Popup.PopupLookUpEditForm>("PopupForm");
                if (form == null)
                {
                    popupBaseEdit.ClosePopup();
                }
                else
                {
                    form.Invoke("EnterValue", Array.Empty<object>());
                }
            }
        }

        #endregion //ClosePopup

        #region RemoveEmptyRows

        /// <summary>
        /// Checks every row up to RowCount and calls RefreshDataSource once if any row is null; for
        /// example, rows [a, null, c] trigger one refresh.
        /// </summary>
        public static void RemoveEmptyRows(this BaseView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            if (Enumerable.Range(0, view.RowCount).Select(view.GetRow).Any(row => row == null))
                view.GridControl.RefreshDataSource();
        }

        #endregion //RemoveEmptyRows

        #region Layout
        
        /// <summary>
        /// Stores the layout under FormProperty.GridLayout.
        /// </summary>
        public static void SaveLayoutToPropertyBag(this BaseView view, PropertyBag bag)
        {
            view.SaveLayoutToPropertyBag(bag, FormProperty.GridLayout);
        }

        /// <summary>
        /// TKey must be an enum value type, which keeps bag keys to enum members.
        /// </summary>
        public static void SaveLayoutToPropertyBag<TKey>(this BaseView view, PropertyBag bag, TKey key)
            where TKey : struct, System.Enum
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            if (bag == null)
                throw new ArgumentNullException(nameof(bag));

            using (var stream = new System.IO.MemoryStream())
            {
                view.SaveLayoutToStream(stream);
                // ToArray copies the whole stream contents no matter where the stream position is
                // after saving.
                bag.Add(key, stream.ToArray());
            }
        }

        public static void RestoreLayoutFromPropertyBag(this BaseView view, PropertyBag bag)
        {
            view.RestoreLayoutFromPropertyBag(bag, FormProperty.GridLayout);
        }

        public static void RestoreLayoutFromPropertyBag(this BaseView view, PropertyBag bag, bool clearColumnsFilter)
        {
            view.RestoreLayoutFromPropertyBag(bag, FormProperty.GridLayout, clearColumnsFilter);
        }

        public static void RestoreLayoutFromPropertyBag(this BaseView view, PropertyBag bag, Enum key)
        {
            view.RestoreLayoutFromPropertyBagCore(bag, key);

            // If user has filtered something off on last session we must clear filters in order to make
            // sure that grid layout is restored properly.
            var grid = view as ColumnView;
            grid?.ClearColumnsFilter();
        }

        /// <summary>
        /// Filters are cleared only when the caller asks for it and the view is a ColumnView.
        /// </summary>
        public static void RestoreLayoutFromPropertyBag(this BaseView view, PropertyBag bag, Enum key, bool clearColumnsFilter)
        {
            view.RestoreLayoutFromPropertyBagCore(bag, key);

            if (view is ColumnView grid && clearColumnsFilter)
                grid.ClearColumnsFilter();
        }

        /// <summary>
        /// Null checks shared by all restore overloads; the stored byte array is wrapped in a
        /// stream and handed to RestoreLayoutFromStream.
        /// </summary>
        private static void RestoreLayoutFromPropertyBagCore(this BaseView view, PropertyBag bag, Enum key)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            if (bag == null)
                throw new ArgumentNullException(nameof(bag));

            using (var stream = new System.IO.MemoryStream(bag.Get<byte[]>(key)))
            {
                view.RestoreLayoutFromStream(stream);
            }
        }
        
        #endregion //Layout

        #region RemovePrefixFromGroupRowTitle

        /// <summary>
        /// Removing before adding keeps a single handler however many times this is called.
        /// </summary>
        public static void RemoveGroupRowTitlePrefix(this GridView view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));

            view.CustomDrawGroupRow -= HandleCustomDrawGroupRow;
            view.CustomDrawGroupRow += HandleCustomDrawGroupRow;
        }

        private static void HandleCustomDrawGroupRow(object sender, RowObjectCustomDrawEventArgs e)
        {
            if (e.Info is GridGroupRowInfo info)
            {
                // Replaces the drawn text with the group value text only, dropping anything else
                // GroupText held, such as the column caption.
                info.GroupText = info.GroupValueText;
            }
        }

        #endregion //RemovePrefixFromGroupRowTitle
    }
}
