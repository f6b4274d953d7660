/*
 * Adds the read-only cell copy menu to DevExpress TreeList controls. The container overload scans
 * the component's TreeList fields, private ones included, and subscribes each tree that has no
 * PopupMenuShowing handler yet, detected through its Events list and a key read by reflection.
 * Unlike the grid version, it does not recurse into user controls. TryShowCellCopyMenu is public
 * so callers with their own handler can reuse the check with their own read-only rule.
 */
using System;
using System.ComponentModel;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Internal;

namespace Jaltalia.Windows.Forms
{
    public static class TreeListExtensions
    {
        #region EnableCellCopyByContextMenu

        /// <summary>
        /// Key for PopupMenuShowing handlers in a TreeList's EventHandlerList, read by reflection
        /// from the field "onPopupMenuShowing".
        /// </summary>
        private static readonly object treeListOnPopupMenuShowing
            = typeof(TreeList).GetFieldValue<object>("onPopupMenuShowing");

        public static void EnableCellCopyByContextMenu(IComponent container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            const bool nonPublic = true;

            foreach (var fieldInfo in container.GetType().GetFieldInfos(typeof(TreeList), nonPublic))
            {
                if (!(fieldInfo.GetValue(container) is TreeList treeList))
                    continue;

                if (HasPopupMenuShowingEventHandler(treeList) == true)
                    continue; //TreeList has been initialized and it has PopupMenuShowingEventHandler

                EnableCellCopyByContextMenu(treeList);
            }
        }

        public static void EnableCellCopyByContextMenu(this TreeList treeList)
        {
            if (treeList == null)
                throw new ArgumentNullException(nameof(treeList));

            // Removing before adding keeps exactly one subscription across repeated calls.
            treeList.PopupMenuShowing -= HandlePopupMenuShowingForCellCopyByContextMenu;
            treeList.PopupMenuShowing += HandlePopupMenuShowingForCellCopyByContextMenu;
        }

        /// <summary>
        /// isFocusedNodeReadOnly receives the focused column and must return true for the copy menu
        /// to replace the default one.
        /// </summary>
        public static void TryShowCellCopyMenu(this TreeList treeList, PopupMenuShowingEventArgs args, Func<TreeListColumn, bool> isFocusedNodeReadOnly)
        {
            if (treeList == null)
                throw new ArgumentNullException(nameof(treeList));

            if (args == null)
                throw new ArgumentNullException(nameof(args));

            if (isFocusedNodeReadOnly == null)
                throw new ArgumentNullException(nameof(isFocusedNodeReadOnly));

            // The hit test is computed from the event's point, since only a cell click qualifies.
            var hitInfo = treeList.CalcHitInfo(args.Point);

            // Leaves the default menu when another handler disallowed it, the click is not on a
            // cell, no column is focused, or the caller's rule says the cell is editable.
            if (!args.Allow || hitInfo.HitInfoType != HitInfoType.Cell || treeList.FocusedColumn == null
                || isFocusedNodeReadOnly(treeList.FocusedColumn) == false)
                return;

            // Takes the focused node's display text for the focused column rather than the clicked
            // cell's.
            var text = treeList.FocusedNode.GetDisplayText(treeList.FocusedColumn);
            if (text.IsNullOrWhiteSpace())
                return;

            // Clearing Allow suppresses the tree's default menu before the copy menu is shown.
            args.Allow = false;
            CellCopyHelper.ShowContextMenu(text);
        }

        private static void HandlePopupMenuShowingForCellCopyByContextMenu(object sender, PopupMenuShowingEventArgs e)
        {
            var treeList = (TreeList)sender;
            // A cell counts as read-only when either its column disallows edits or the tree is not
            // editable; for example, AllowEdit true with Editable false is read-only.
            treeList.TryShowCellCopyMenu(e, (column) => !column.OptionsColumn.AllowEdit || !treeList.OptionsBehavior.Editable);
        }

        private static bool HasPopupMenuShowingEventHandler(this TreeList treeList)
        {
            var eventHandlerList = treeList.GetPropertyValue<EventHandlerList>("Events");
            return eventHandlerList[treeListOnPopupMenuShowing] != null;
        }

        #endregion //EnableCellCopyByContextMenu
    }
}
