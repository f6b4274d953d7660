// Stands in for DevExpress WinForms (XtraGrid): a grid control and its view on a plain DataGridView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Base.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    /// <summary>Shows, selects and edits the rows of its data source through its main view.</summary>
    public class GridControl : Control
    {
        internal readonly DataGridView Grid = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersWidth = 24,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false, AutoGenerateColumns = false,
        };
        object dataSource;
        BaseView mainView;
        public GridControl()
        {
            Controls.Add(Grid);
            Grid.KeyDown += (s, e) => ProcessGridKey?.Invoke(this, e);
            Grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Grid.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) (mainView as GridView)?.RaisePopupMenuShowing(e.Location); };
            Grid.CellFormatting += (s, e) => (mainView as ColumnView)?.FormatCell(e);
            Grid.DataError += (s, e) => e.ThrowException = false;
            MainView = new GridView();
        }
        public event KeyEventHandler ProcessGridKey;
        public object DataSource
        {
            get => dataSource;
            set { dataSource = value; (mainView as ColumnView)?.Bind(); }
        }
        public BaseView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value == null) return;
                if (!Views.Contains(value)) Views.Add(value);
                value.GridControl = this;
            }
        }
        public BaseView FocusedView => mainView;
        public Collection<BaseView> Views { get; } = new Collection<BaseView>();
        public Collection<RepositoryItem> RepositoryItems { get; } = new Collection<RepositoryItem>();
        public bool IsFocused => ContainsFocus;
        public void RefreshDataSource() { (dataSource as BindingSource)?.ResetBindings(false); (mainView as ColumnView)?.Bind(); }
        void RaiseEditorKeyDown(KeyEventArgs e) { ProcessGridKey?.Invoke(this, e); if (!e.Handled && e.KeyCode == Keys.Return) mainView?.PostEditor(); }
    }

    public class GridColumnSummaryItem
    {
        public SummaryItemType SummaryType { get; set; } = SummaryItemType.None;
        public string DisplayFormat { get; set; }
        public IFormatProvider Format { get; set; }
        public SummaryMode Mode { get; set; }
        public string FieldName { get; set; }
        /// <summary>
        /// Only stores the settings in this stub; no summary value is computed or shown, unlike
        /// DevExpress, which calculates the summary and shows it in the footer.
        /// </summary>
        public void SetSummary(SummaryItemType summaryType, string displayFormat, IFormatProvider format, SummaryMode mode) { SummaryType = summaryType; DisplayFormat = displayFormat; Format = format; Mode = mode; }
    }
    public class GridColumnSummaryItemCollection : Collection<GridColumnSummaryItem> { }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        internal event EventHandler Changed;
        bool allowEdit = true, readOnly, allowFocus = true, tabStop = true;
        public bool AllowEdit { get => allowEdit; set { allowEdit = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool AllowFocus { get => allowFocus; set { allowFocus = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool ReadOnly { get => readOnly; set { readOnly = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool TabStop { get => tabStop; set { tabStop = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    public class GridColumn
    {
        string fieldName = string.Empty, caption, toolTip;
        int visibleIndex = -1;
        RepositoryItem columnEdit;
        public GridColumn() => OptionsColumn.Changed += (s, e) => View?.ApplyColumnOptions(this);
        public string Name { get; set; }
        public string FieldName { get => fieldName; set { fieldName = value ?? string.Empty; View?.Bind(); } }
        public string Caption { get => caption ?? fieldName; set { caption = value; View?.Bind(); } }
        public string ToolTip { get => toolTip; set { toolTip = value; View?.Bind(); } }
        public int VisibleIndex { get => visibleIndex; set { visibleIndex = value; View?.Bind(); } }
        public bool Visible { get => visibleIndex >= 0; set => VisibleIndex = value ? Math.Max(visibleIndex, View?.Columns.Count(c => c.Visible) ?? 0) : -1; }
        /// <summary>
        /// Only stored here; a change reaches the shown column at the next rebind, unlike
        /// DevExpress, which resizes the column at once.
        /// </summary>
        public int Width { get; set; } = 75;
        public RepositoryItem ColumnEdit { get => columnEdit; set { columnEdit = value; View?.Bind(); } }
        public RepositoryItem RealColumnEdit => columnEdit ?? (realEdit ??= new RepositoryItemTextEdit());
        RepositoryItem realEdit;
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public GridColumnSummaryItemCollection Summary { get; } = new GridColumnSummaryItemCollection();
        /// <summary>
        /// Stored but never read in this stub, so no unbound column gets data, unlike DevExpress,
        /// which creates unbound columns of this type.
        /// </summary>
        public UnboundColumnType UnboundType { get; set; }
        public ColumnView View { get; internal set; }
        internal DataGridViewColumn GridViewColumn { get; set; }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly ColumnView view;
        internal GridColumnCollection(ColumnView view) => this.view = view;
        public GridColumn this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName || c.Name == fieldName);
        internal GridColumn AddField(string fieldName) { var c = new GridColumn { FieldName = fieldName, VisibleIndex = Count }; Add(c); return c; }
        public void AddRange(IEnumerable<GridColumn> columns) { foreach (var c in columns) Add(c); }
        protected override void InsertItem(int index, GridColumn item) { item.View = view; base.InsertItem(index, item); view.Bind(); }
        protected override void RemoveItem(int index) { this[index].View = null; base.RemoveItem(index); view.Bind(); }
        protected override void ClearItems() { foreach (var c in this) c.View = null; base.ClearItems(); view.Bind(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class ColumnViewOptionsBehavior
    {
        internal event EventHandler Changed;
        bool editable = true, readOnly;
        public bool Editable { get => editable; set { editable = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool ReadOnly { get => readOnly; set { readOnly = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    public delegate void RowObjectCustomDrawEventHandler(object sender, RowObjectCustomDrawEventArgs e);
    public class RowObjectCustomDrawEventArgs : EventArgs
    {
        public RowObjectCustomDrawEventArgs(object info) => Info = info;
        public object Info { get; }
        public bool Handled { get; set; }
    }

    /// <summary>A view of a grid control's rows.</summary>
    public class BaseView : Component
    {
        static readonly object keyDown = new object();
        GridControl gridControl;
        int updateCount;
        public GridControl GridControl { get => gridControl; set { gridControl = value; if (value != null && value.MainView != this) value.MainView = this; OnGridControlChanged(); } }
        internal DataGridView Grid => gridControl?.Grid;
        internal virtual void OnGridControlChanged() { }
        public string Name { get; set; }
        public object DataSource => gridControl?.DataSource;
        public event KeyEventHandler KeyDown { add => Events.AddHandler(keyDown, value); remove => Events.RemoveHandler(keyDown, value); }
        internal void RaiseKeyDown(KeyEventArgs e) => (Events[keyDown] as KeyEventHandler)?.Invoke(this, e);
        /// <summary>
        /// Always null in this stub, even while a cell is being edited, unlike DevExpress, which
        /// returns the in-place editor that is currently active.
        /// </summary>
        public BaseEdit ActiveEditor => null;
        public bool IsEditing => Grid?.IsCurrentCellInEditMode ?? false;
        public bool PostEditor() => Grid == null || !Grid.IsCurrentCellInEditMode || Grid.EndEdit();
        public void HideEditor() => Grid?.CancelEdit();
        public void BeginUpdate() { if (updateCount++ == 0) Grid?.SuspendLayout(); }
        public void EndUpdate() { if (updateCount > 0 && --updateCount == 0) Grid?.ResumeLayout(); }
        public int RowCount => Grid?.RowCount ?? 0;
        public object GetRow(int rowHandle) => Grid != null && rowHandle >= 0 && rowHandle < Grid.RowCount ? Grid.Rows[rowHandle].DataBoundItem : null;
        /// <summary>Writes the column layout (field, visible index, width) as lines of text.</summary>
        public virtual void SaveLayoutToStream(Stream stream)
        {
            // Saves only field, visible index and width as tab-separated lines, unlike DevExpress,
            // which saves a much fuller XML layout. Layouts saved by one cannot be restored by the
            // other.
            var writer = new StreamWriter(stream);
            if (this is ColumnView view)
                foreach (var c in view.Columns) writer.WriteLine($"{c.FieldName}\t{c.VisibleIndex}\t{c.GridViewColumn?.Width ?? c.Width}");
            writer.Flush();
        }
        public virtual void RestoreLayoutFromStream(Stream stream)
        {
            if (this is not ColumnView view) return;
            var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var parts = line.Split('\t');
                var column = parts.Length == 3 ? view.Columns[parts[0]] : null;
                if (column == null) continue;
                column.Width = int.Parse(parts[2]);
                column.VisibleIndex = int.Parse(parts[1]);
            }
        }
    }

    public class ColumnView : BaseView
    {
        public ColumnView() { Columns = new GridColumnCollection(this); OptionsBehavior.Changed += (s, e) => ApplyEditable(); }
        public GridColumnCollection Columns { get; }
        public ColumnViewOptionsBehavior OptionsBehavior { get; } = new ColumnViewOptionsBehavior();
        public IEnumerable<GridColumn> VisibleColumns => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex);
        public int DataRowCount => RowCount;
        public bool IsMultiSelect => Grid?.MultiSelect ?? false;
        internal override void OnGridControlChanged() { if (Grid != null) Grid.KeyDown += (s, e) => RaiseKeyDown(e); Bind(); }
        bool binding;
        /// <summary>Builds the grid's columns from this view's columns (made from the data source's fields when there are none) and binds the data source.</summary>
        internal void Bind()
        {
            var grid = Grid;
            if (grid == null || GridControl.MainView != this || binding) return;
            binding = true;
            try
            {
                if (Columns.Count == 0 && GridControl.DataSource != null)
                    foreach (PropertyDescriptor property in ListBindingHelper.GetListItemProperties(GridControl.DataSource)) Columns.AddField(property.Name);
            }
            finally { binding = false; }
            grid.DataSource = null;
            grid.Columns.Clear();
            foreach (var column in VisibleColumns)
            {
                var c = CreateGridColumn(column.RealColumnEdit);
                c.DataPropertyName = column.FieldName; c.Name = column.FieldName; c.HeaderText = column.Caption; c.ToolTipText = column.ToolTip; c.Tag = column; c.Width = column.Width;
                column.GridViewColumn = c;
                grid.Columns.Add(c);
            }
            grid.DataSource = GridControl.DataSource;
            foreach (var column in Columns) ApplyColumnOptions(column);
            ApplyEditable();
        }
        static DataGridViewColumn CreateGridColumn(RepositoryItem edit)
        {
            switch (edit)
            {
                case RepositoryItemCheckEdit _: return new DataGridViewCheckBoxColumn();
                case RepositoryItemLookUpEdit lookUp:
                    return new DataGridViewComboBoxColumn { DataSource = lookUp.DataSourceForDropDown, DisplayMember = lookUp.DisplayMember, ValueMember = lookUp.ValueMember, DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                case RepositoryItemImageComboBox image:
                    var items = image.Items.OfType<ImageComboBoxItem>().ToList();
                    return new DataGridViewComboBoxColumn { DataSource = items, DisplayMember = nameof(ImageComboBoxItem.Description), ValueMember = nameof(ImageComboBoxItem.Value), DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                case RepositoryItemComboBox combo:
                    var column = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                    column.Items.AddRange(combo.Items.ToArray());
                    return column;
                default: return new DataGridViewTextBoxColumn();
            }
        }
        internal void ApplyColumnOptions(GridColumn column)
        {
            var c = column.GridViewColumn;
            if (c == null || c.DataGridView == null) return;
            c.ReadOnly = column.OptionsColumn.ReadOnly || !column.OptionsColumn.AllowEdit || column.RealColumnEdit.ReadOnly;
        }
        void ApplyEditable() { if (Grid != null) Grid.ReadOnly = OptionsBehavior.ReadOnly || !OptionsBehavior.Editable; }
        internal void FormatCell(DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex < 0 || Grid.Columns[e.ColumnIndex].Tag is not GridColumn column) return;
            if (column.RealColumnEdit is RepositoryItemLookUpEdit lookUp) { e.Value = lookUp.GetDisplayText(e.Value); e.FormattingApplied = true; return; }
            if (Grid.Columns[e.ColumnIndex] is not DataGridViewTextBoxColumn) return;
            var format = column.DisplayFormat.IsEmpty ? column.RealColumnEdit.DisplayFormat : column.DisplayFormat;
            if (format.IsEmpty) return;
            e.Value = format.GetDisplayText(e.Value);
            e.FormattingApplied = true;
        }
        public GridColumn FocusedColumn
        {
            get => Grid?.CurrentCell?.OwningColumn?.Tag as GridColumn;
            set { if (Grid != null && value?.GridViewColumn?.DataGridView == Grid && Grid.CurrentCell != null) Grid.CurrentCell = Grid[value.GridViewColumn.Index, Grid.CurrentCell.RowIndex]; }
        }
        public int FocusedRowHandle
        {
            get => Grid?.CurrentCell?.RowIndex ?? DataController.InvalidRow;
            set
            {
                if (Grid == null || value < 0 || value >= Grid.RowCount) return;
                var columnIndex = Grid.CurrentCell?.ColumnIndex ?? Grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Visible)?.Index ?? -1;
                if (columnIndex >= 0) Grid.CurrentCell = Grid[columnIndex, value];
            }
        }
        public bool IsFirstRow => FocusedRowHandle == 0;
        public bool IsLastRow => FocusedRowHandle == RowCount - 1;
        public void SelectRow(int rowHandle) { if (Grid != null && rowHandle >= 0 && rowHandle < Grid.RowCount) Grid.Rows[rowHandle].Selected = true; }
        public void ClearSelection() => Grid?.ClearSelection();
        /// <summary>The stand-in grid filters no columns, so there is no filter to clear.</summary>
        public void ClearColumnsFilter() { }
        public void CloseEditor() => PostEditor();
        public void ShowEditor() => Grid?.BeginEdit(true);
        public BaseViewInfo GetViewInfo() => new GridViewInfo(this);
    }
}

namespace DevExpress.XtraGrid.Views.Base.ViewInfo
{
    public class BaseViewInfo
    {
        internal BaseViewInfo(BaseView view) => View = view;
        internal BaseView View { get; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptionsHint
    {
        readonly GridView view;
        internal GridOptionsHint(GridView view) => this.view = view;
        /// <summary>
        /// Maps to DataGridView.ShowCellToolTips, so turning it off also hides cell tooltips,
        /// unlike DevExpress, where the option covers only column header hints.
        /// </summary>
        public bool ShowColumnHeaderHints { get => view.Grid?.ShowCellToolTips ?? true; set { if (view.Grid != null) view.Grid.ShowCellToolTips = value; } }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridHitInfo hitInfo, Point point) { HitInfo = hitInfo; Point = point; }
        public GridHitInfo HitInfo { get; }
        public Point Point { get; }
        public bool Allow { get; set; } = true;
    }

    public class GridView : ColumnView
    {
        static readonly object onPopupMenuShowing = new object();
        public GridView() => OptionsHint = new GridOptionsHint(this);
        public GridView(GridControl gridControl) : this() => GridControl = gridControl;
        public GridOptionsHint OptionsHint { get; }
        public event PopupMenuShowingEventHandler PopupMenuShowing { add => Events.AddHandler(onPopupMenuShowing, value); remove => Events.RemoveHandler(onPopupMenuShowing, value); }
        /// <summary>Raised for group rows; the stand-in grid does not group rows.</summary>
        public event RowObjectCustomDrawEventHandler CustomDrawGroupRow;
        internal void RaisePopupMenuShowing(Point point) => (Events[onPopupMenuShowing] as PopupMenuShowingEventHandler)?.Invoke(this, new PopupMenuShowingEventArgs(CalcHitInfo(point), point));
        public GridHitInfo CalcHitInfo(Point point)
        {
            var hit = Grid?.HitTest(point.X, point.Y);
            return new GridHitInfo(hit != null && hit.Type == DataGridViewHitTestType.Cell, hit?.RowIndex ?? -1);
        }
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            if (Grid == null || column?.GridViewColumn == null || rowHandle < 0 || rowHandle >= Grid.RowCount) return string.Empty;
            return Convert.ToString(Grid[column.GridViewColumn.Index, rowHandle].FormattedValue) ?? string.Empty;
        }
        /// <summary>The stand-in grid shows no detail rows, so there is nothing to expand.</summary>
        public void SetMasterRowExpanded(int rowHandle, bool expand) { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        internal GridHitInfo(bool inRowCell, int rowHandle) { InRowCell = inRowCell; RowHandle = rowHandle; }
        public bool InRowCell { get; }
        public int RowHandle { get; }
    }
    public class GridCellInfo { internal GridCellInfo(Rectangle bounds) => Bounds = bounds; public Rectangle Bounds { get; } }
    public class GridGroupRowInfo { public string GroupText { get; set; } public string GroupValueText { get; set; } }
    public class GridViewInfo : BaseViewInfo
    {
        internal GridViewInfo(ColumnView view) : base(view) { }
        public GridCellInfo GetGridCellInfo(int rowHandle, GridColumn column)
        {
            var grid = ((ColumnView)View).GridControl?.Grid;
            if (grid == null || column?.GridViewColumn == null) return null;
            return new GridCellInfo(grid.GetCellDisplayRectangle(column.GridViewColumn.Index, rowHandle, false));
        }
    }
}

namespace DevExpress.XtraGrid.Views.Layout.ViewInfo
{
    public class LayoutViewCard { public Rectangle Bounds { get; set; } public int RowHandle { get; set; } }
    /// <summary>Card layout information; the stand-in grid shows rows only, so it has no cards.</summary>
    public class LayoutViewInfo : BaseViewInfo
    {
        internal LayoutViewInfo(BaseView view) : base(view) { }
        public List<LayoutViewCard> VisibleCards { get; } = new List<LayoutViewCard>();
    }
}
