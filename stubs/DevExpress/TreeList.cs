// Stands in for DevExpress WinForms (XtraTreeList): a tree of data rows on a plain TreeView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Handler;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
    public enum HitInfoType { None, Cell, Button, Column, ColumnEdge, Row, Empty }

    public class TreeListOptionsBehavior { public bool Editable { get; set; } = true; public bool ReadOnly { get; set; } }
    public class TreeListHitInfo { internal TreeListHitInfo(HitInfoType type, TreeListNode node) { HitInfoType = type; Node = node; } public HitInfoType HitInfoType { get; } public TreeListNode Node { get; } }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(Point point) => Point = point;
        public Point Point { get; }
        public bool Allow { get; set; } = true;
    }

    public class VirtualTreeGetChildNodesInfo { internal VirtualTreeGetChildNodesInfo(object node) => Node = node; public object Node { get; } public IList Children { get; set; } }
    public class VirtualTreeGetCellValueInfo { internal VirtualTreeGetCellValueInfo(object node, TreeListColumn column) { Node = node; Column = column; } public object Node { get; } public TreeListColumn Column { get; } public object CellData { get; set; } }
    public class VirtualTreeSetCellValueInfo { internal VirtualTreeSetCellValueInfo(object node, TreeListColumn column, object newCellData) { Node = node; Column = column; NewCellData = newCellData; } public object Node { get; } public TreeListColumn Column { get; } public object NewCellData { get; } }

    /// <summary>Shows the rows of its data source as a tree; a virtual data source supplies children and cell values.</summary>
    public class TreeList : Control
    {
        public interface IVirtualTreeListData
        {
            void VirtualTreeGetChildNodes(VirtualTreeGetChildNodesInfo info);
            void VirtualTreeGetCellValue(VirtualTreeGetCellValueInfo info);
            void VirtualTreeSetCellValue(VirtualTreeSetCellValueInfo info);
        }

        static readonly object onPopupMenuShowing = new object();
        /// <summary>
        /// Check boxes are always shown here. DevExpress shows them only when
        /// OptionsView.ShowCheckBoxes is set, and that is off by default.
        /// </summary>
        internal readonly TreeView View = new TreeView { Dock = DockStyle.Fill, HideSelection = false, CheckBoxes = true };
        object dataSource;
        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            Nodes = new TreeListNodes(this, null);
            Controls.Add(View);
            View.BeforeExpand += (s, e) => ((TreeListNode)e.Node.Tag).LoadChildren();
            View.AfterCheck += (s, e) => { if (e.Action != TreeViewAction.Unknown && e.Node.Tag is TreeListNode node) node.OnCheckChanged(); };
            View.DoubleClick += (s, e) => OnDoubleClick(e);
            View.BeforeLabelEdit += (s, e) => e.CancelEdit = OptionsBehavior.ReadOnly || !OptionsBehavior.Editable || DisplayColumn == null || DisplayColumn.OptionsColumn.ReadOnly || !DisplayColumn.OptionsColumn.AllowEdit;
            View.AfterLabelEdit += (s, e) => { if (e.Label != null && e.Node.Tag is TreeListNode node) SetCellValue(node.Data, DisplayColumn, e.Label); };
            View.LabelEdit = true;
            // The event is raised on every right mouse-up, and Allow is never read afterwards.
            // Setting it to false changes nothing in this stub.
            View.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) (Events[onPopupMenuShowing] as PopupMenuShowingEventHandler)?.Invoke(this, new PopupMenuShowingEventArgs(e.Location)); };
            Handler = new TreeListHandler(this);
        }
        public TreeListColumnCollection Columns { get; }
        public TreeListNodes Nodes { get; }
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListColumn FocusedColumn { get; set; }
        public TreeListNode FocusedNode { get => View.SelectedNode?.Tag as TreeListNode; set => View.SelectedNode = value?.TreeNode; }
        public bool HasFocus => ContainsFocus;
        protected TreeListHandler Handler { get; }
        public event PopupMenuShowingEventHandler PopupMenuShowing { add => Events.AddHandler(onPopupMenuShowing, value); remove => Events.RemoveHandler(onPopupMenuShowing, value); }
        public object DataSource { get => dataSource; set { dataSource = value; RefreshDataSource(); } }
        public void RefreshDataSource()
        {
            View.BeginUpdate();
            try { Nodes.Clear(); foreach (var row in GetChildren(null)) Nodes.Add(new TreeListNode(this, row)); }
            finally { View.EndUpdate(); }
        }
        internal IList GetChildren(object row)
        {
            if (dataSource is IVirtualTreeListData data)
            {
                var info = new VirtualTreeGetChildNodesInfo(row ?? dataSource);
                data.VirtualTreeGetChildNodes(info);
                return info.Children ?? (row == null ? DevExpress.Data.ListSourceDataController.ToList(dataSource) : null) ?? new object[0];
            }
            // Without a virtual source, only the top level comes from the list and every row gets
            // no children, so the tree stays flat. DevExpress builds the hierarchy from
            // KeyFieldName and ParentFieldName.
            return row == null ? DevExpress.Data.ListSourceDataController.ToList(dataSource) ?? new object[0] : new object[0];
        }
        internal object GetCellValue(object row, TreeListColumn column)
        {
            if (column == null || row == null) return row;
            if (dataSource is IVirtualTreeListData data) { var info = new VirtualTreeGetCellValueInfo(row, column); data.VirtualTreeGetCellValue(info); return info.CellData; }
            return string.IsNullOrEmpty(column.FieldName) ? null : TypeDescriptor.GetProperties(row).Find(column.FieldName, true)?.GetValue(row);
        }
        /// <summary>
        /// Each node shows only this one column's text as its label. DevExpress shows every visible
        /// column as a cell.
        /// </summary>
        internal TreeListColumn DisplayColumn => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault() ?? Columns.FirstOrDefault();
        void SetCellValue(object row, TreeListColumn column, object value)
        {
            if (dataSource is IVirtualTreeListData data) data.VirtualTreeSetCellValue(new VirtualTreeSetCellValueInfo(row, column, value));
            else TypeDescriptor.GetProperties(row).Find(column.FieldName, true)?.SetValue(row, value);
        }
        public TreeListHitInfo CalcHitInfo(Point point)
        {
            var hit = View.HitTest(point);
            var type = hit.Node == null ? HitInfoType.Empty
                : (hit.Location & (TreeViewHitTestLocations.Label | TreeViewHitTestLocations.Image)) != 0 ? HitInfoType.Cell
                : hit.Location == TreeViewHitTestLocations.PlusMinus ? HitInfoType.Button : HitInfoType.Row;
            return new TreeListHitInfo(type, hit.Node?.Tag as TreeListNode);
        }
        public void MakeNodeVisible(TreeListNode node) => node?.TreeNode.EnsureVisible();
        /// <summary>
        /// This does nothing, unlike DevExpress, where it saves the active editor's value to the
        /// data source. Here an edited label reaches the row only through the AfterLabelEdit
        /// handler.
        /// </summary>
        public void PostEditor() { }
        public void CloseEditor() => PostEditor();
        public void HideEditor() { if (View.SelectedNode?.IsEditing == true) View.SelectedNode.EndEdit(true); }
    }
}

namespace DevExpress.XtraTreeList.Data { public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object } }

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn { public bool AllowEdit { get; set; } = true; public bool ReadOnly { get; set; } }

    public class TreeListColumn
    {
        public string Name { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public string Caption { get; set; }
        public string ToolTip { get; set; }
        public int VisibleIndex { get; set; } = -1;
        public bool Visible { get => VisibleIndex >= 0; set => VisibleIndex = value ? Math.Max(VisibleIndex, 0) : -1; }
        public RepositoryItem ColumnEdit { get; set; }
        public FormatInfo Format { get; } = new FormatInfo();
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public SummaryItemType SummaryFooter { get; set; } = SummaryItemType.None;
        public string SummaryFooterStrFormat { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public TreeList TreeList { get; internal set; }
    }

    public class TreeListColumnCollection : Collection<TreeListColumn>
    {
        readonly TreeList treeList;
        internal TreeListColumnCollection(TreeList treeList) => this.treeList = treeList;
        public TreeListColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName || c.Name == fieldName);
        public void AddRange(IEnumerable<TreeListColumn> columns) { foreach (var c in columns) Add(c); }
        protected override void InsertItem(int index, TreeListColumn item) { item.TreeList = treeList; base.InsertItem(index, item); }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        bool loaded;
        internal TreeListNode(TreeList treeList, object row)
        {
            TreeList = treeList;
            Data = row;
            TreeNode = new TreeNode { Tag = this };
            Nodes = new TreeListNodes(treeList, this);
            TreeNode.Text = GetDisplayText();
            if (treeList.GetChildren(row).Count > 0) TreeNode.Nodes.Add(new TreeNode());
        }
        internal TreeNode TreeNode { get; }
        internal object Data { get; }
        public TreeList TreeList { get; }
        public TreeListNodes Nodes { get; }
        public bool Checked { get => TreeNode.Checked; set => TreeNode.Checked = value; }
        public bool Selected { get => TreeList.View.SelectedNode == TreeNode; set { if (value) TreeList.View.SelectedNode = TreeNode; } }
        internal void OnCheckChanged() { }
        internal void LoadChildren()
        {
            if (loaded) return;
            loaded = true;
            TreeNode.Nodes.Clear();
            foreach (var row in TreeList.GetChildren(Data)) Nodes.Add(new TreeListNode(TreeList, row));
        }
        internal object GetValue(TreeListColumn column) => TreeList.GetCellValue(Data, column);
        /// <summary>The cell text of the column; without a column the node's shown text (its first visible column).</summary>
        public string GetDisplayText(TreeListColumn column = null)
        {
            column ??= TreeList.DisplayColumn;
            var value = column == null ? Data : GetValue(column);
            return column?.ColumnEdit?.DisplayFormat is { IsEmpty: false } f ? f.GetDisplayText(value) : column?.Format.GetDisplayText(value) ?? Convert.ToString(value) ?? string.Empty;
        }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        readonly List<TreeListNode> nodes = new List<TreeListNode>();
        readonly TreeList treeList;
        readonly TreeListNode owner;
        internal TreeListNodes(TreeList treeList, TreeListNode owner) { this.treeList = treeList; this.owner = owner; }
        public int Count { get { owner?.LoadChildren(); return nodes.Count; } }
        public TreeListNode this[int index] { get { owner?.LoadChildren(); return nodes[index]; } }
        internal void Add(TreeListNode node) { nodes.Add(node); (owner?.TreeNode.Nodes ?? treeList.View.Nodes).Add(node.TreeNode); }
        internal void Clear() { nodes.Clear(); (owner?.TreeNode.Nodes ?? treeList.View.Nodes).Clear(); }
        public IEnumerator<TreeListNode> GetEnumerator() { owner?.LoadChildren(); return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Handler
{
    /// <summary>Mouse and keyboard handling of a tree list, by control state.</summary>
    public class TreeListHandler
    {
        readonly TreeList treeList;
        internal TreeListHandler(TreeList treeList) => this.treeList = treeList;
        T GetControlState<T>() where T : TreeListControlState => (T)Activator.CreateInstance(typeof(T), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public, null, new object[] { treeList }, null);

        public class TreeListControlState
        {
            readonly TreeList treeList;
            internal TreeListControlState(TreeList treeList) => this.treeList = treeList;
            /// <summary>Toggles a node's check box as a click on it does.</summary>
            protected virtual void OnCheckNode(TreeListNode node) { if (node?.TreeList == treeList) { node.Checked = !node.Checked; node.OnCheckChanged(); } }
        }
    }
}
