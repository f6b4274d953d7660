/*
 * Lists the editable parts of DevExpress grids bound to one binding source so they can be handled
 * like other bound controls. GetAllControlInfos finds the grids under the source's container that
 * IsProviderResponsibleFor accepts. For every ColumnView of each grid, it yields one ColumnInfo
 * per bound column followed by one ColumnViewInfo for the view itself. The sequences are lazy, so
 * grids and columns are read only when the result is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using Jaltalia.Gui;
using Jaltalia.Windows.Forms.Interfaces;

namespace Jaltalia.Windows.Forms.Internal;

internal sealed class GridControlInfoProvider(IBindingSource bindingSource) : IControlInfoProvider
{
    private static readonly System.Func<GridColumn, IControlInfo> createColumnInfo = column => new ColumnInfo(column);
    private readonly IBindingSource bindingSource = bindingSource ?? throw new System.ArgumentNullException(nameof(bindingSource));
    /// <summary>
    /// Set by GetAllControlInfos before GetInfoForGrid uses it; GetInfoForGrid relies on it being
    /// assigned first.
    /// </summary>
    private System.Func<ColumnView, IEnumerable<IControlInfo>> createViewInfo;

    private IEnumerable<DevExpress.XtraGrid.GridControl> GetAllBoundGrids()
    {
        // Without a Control as container there is nothing to search, so no grids are returned.
        if (bindingSource.ContainerControl is not System.Windows.Forms.Control container) return [];
        return ControlAnalyzer.GetControlsOfType<DevExpress.XtraGrid.GridControl>(container, IsProviderResponsibleFor);
    }

    internal bool IsProviderResponsibleFor(DevExpress.XtraGrid.GridControl grid)
    {
        if (grid.DataSource != bindingSource) return false;
        if (grid.MainView is ColumnView mainView
            && !mainView.OptionsBehavior.ReadOnly
            && mainView.OptionsBehavior.Editable)
        {
            // Needs at least one bound column that is neither read-only nor barred from editing;
            // for example, an editable main view with only unbound or read-only columns yields
            // false. Only the main view is tested here, though GetInfoForGrid later covers every
            // view.
            return mainView.Columns
                .OfType<GridColumn>()
                .Any(columnInfo => columnInfo.UnboundType == DevExpress.Data.UnboundColumnType.Bound
                    && !columnInfo.OptionsColumn.ReadOnly
                    && columnInfo.OptionsColumn.AllowEdit);
        }
        return false;
    }

    private IEnumerable<IControlInfo> GetInfoForGrid(DevExpress.XtraGrid.GridControl gridControl)
    {
        return gridControl.Views.OfType<ColumnView>().SelectMany(createViewInfo);
    }

    private IEnumerable<IControlInfo> CreateViewInfo(ColumnView columnView)
    {
        // Only bound columns map to a data member, so unbound ones are skipped.
        return columnView.Columns
            .OfType<GridColumn>()
            .Where(column => column.UnboundType == DevExpress.Data.UnboundColumnType.Bound)
            .Select(createColumnInfo)
            .Concat(new ColumnViewInfo(columnView, bindingSource));
    }

    public IEnumerable<IControlInfo> GetAllControlInfos()
    {
        createViewInfo ??= CreateViewInfo;
        return GetAllBoundGrids().SelectMany(GetInfoForGrid);
    }

    /// <summary>
    /// Adapts one grid column; equality and hash follow the wrapped column, so two wrappers of the
    /// same column compare equal.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{MemberName} - IsReadOnly: {IsReadOnly}")]
    private sealed class ColumnInfo(GridColumn column) : IControlInfo, System.IEquatable<ColumnInfo>, ITooltipExtender
    {
        private readonly GridColumn column = column ?? throw new System.ArgumentNullException(nameof(column));

        public string MemberName => column.FieldName;

        public bool IsReadOnly
        {
            get => column.OptionsColumn.ReadOnly;
            set
            {
                if (IsReadOnly == value) return;

                column.OptionsColumn.ReadOnly = value;
                // Closing the view's open editor stops an edit already in progress on a column
                // that was just made read-only.
                if (value)
                    column.View?.CloseEditor();
            }
        }

        /// <summary>
        /// Grid columns report no length limit and ignore attempts to set one.
        /// </summary>
        public int MaxLength { get => 0; set { } }

        public DataBindingType DataBindingType => DataBindingType.Complex;

        public object Control => column;

        public override bool Equals(object obj) => Equals(obj as ColumnInfo);

        public bool Equals(ColumnInfo other) => other != null && other.column == column;

        public override int GetHashCode() => column.GetHashCode();

        public void ExtendTooltip() => TooltipExtender.Extend(column);
    }

    /// <summary>
    /// Stands for a whole ColumnView: its MemberName is the binding source's, its read-only flag
    /// maps to the view's behavior option, and it has no single control to return.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{MemberName} - IsReadOnly: {IsReadOnly}")]
    private sealed class ColumnViewInfo : IControlInfo, System.IEquatable<ColumnViewInfo>
    {
        private readonly ColumnView gridView;
        private readonly IBindingSource bindingSource;

        internal ColumnViewInfo(ColumnView gridView, IBindingSource bindingSource)
        {
            this.gridView = gridView ?? throw new System.ArgumentNullException(nameof(gridView));
            this.bindingSource = bindingSource ?? throw new System.ArgumentNullException(nameof(bindingSource));
        }

        public string MemberName => bindingSource.MemberName;

        public bool IsReadOnly { get => gridView.OptionsBehavior.ReadOnly; set => gridView.OptionsBehavior.ReadOnly = value; }
        public int MaxLength { get => 0; set { } }
        public DataBindingType DataBindingType => DataBindingType.Complex;
        public object Control => null;

        public bool Equals(ColumnViewInfo other) => other != null && other.gridView == gridView;
        public override bool Equals(object obj) => Equals(obj as ColumnViewInfo);

        public override int GetHashCode() => gridView.GetHashCode();
    }
}
