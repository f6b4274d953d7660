/*
 * Supplies IControlInfo entries for the tree lists bound to one binding source, looked up among
 * the controls of that source's container. A tree list qualifies when its DataSource is that same
 * binding source, it is editable and not read-only, and at least one bound column is editable. For
 * each such tree list it yields one ColumnInfo per bound column plus one TreeListInfo for the
 * whole tree list. This lets callers toggle read-only state per column or per tree list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;
using Jaltalia.Gui;
using Jaltalia.Windows.Forms.Interfaces;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class TreeListControlInfoProvider : IControlInfoProvider
	{
		/// <summary>
		/// Wraps one tree list column; equality and hash code go by column reference, so two
		/// wrappers of the same column are equal.
		/// </summary>
		[DebuggerDisplay("{MemberName} - IsReadOnly: {IsReadOnly}")]
		private sealed class ColumnInfo : IControlInfo, IEquatable<ColumnInfo>, ITooltipExtender
		{
			private readonly TreeListColumn column;

			internal ColumnInfo(TreeListColumn column)
			{
				this.column = column ?? throw new ArgumentNullException(nameof(column));
			}

			public string MemberName => column.FieldName;
			public bool IsReadOnly
			{
				get
				{
					return column.OptionsColumn.ReadOnly;
				}
				set
				{
					if (IsReadOnly == value)
						return;

					column.OptionsColumn.ReadOnly = value;

					// Becoming read-only closes any open editor so an edit in progress does not
					// continue past the change.
					if (value)
						column.TreeList.CloseEditor();
				}
			}

			/// <summary>
			/// Tree list columns report no length limit: the getter always returns 0 and the setter
			/// ignores values.
			/// </summary>
			public int MaxLength
			{
				get
				{
					return 0;
				}

				set
				{
				}
			}

			public DataBindingType DataBindingType => DataBindingType.Complex;
			public object Control => column;

			public override bool Equals(object obj) => Equals(obj as ColumnInfo);
			public bool Equals(ColumnInfo other) => other != null && ReferenceEquals(other.column, column);
			public override int GetHashCode() => column.GetHashCode();

			public void ExtendTooltip()
			{
				TooltipExtender.Extend(column);
			}
		}

		/// <summary>
		/// Stands for the whole tree list; Control is null and MemberName comes from the binding
		/// source, not from a column.
		/// </summary>
		[DebuggerDisplay("{MemberName} - IsReadOnly: {IsReadOnly}")]
		private sealed class TreeListInfo : IControlInfo, IEquatable<TreeListInfo>
		{
			private readonly TreeList gridView;
			private readonly Gui.IBindingSource bindingSource;

			internal TreeListInfo(TreeList gridView, Gui.IBindingSource bindingSource)
			{
				this.gridView = gridView ?? throw new ArgumentNullException(nameof(gridView));
				this.bindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));
			}

			public string MemberName => bindingSource.MemberName;

			public bool IsReadOnly
			{
				get
				{
					return gridView.OptionsBehavior.ReadOnly;
				}
				set
				{
					gridView.OptionsBehavior.ReadOnly = value;
				}
			}

			public int MaxLength
			{
				get
				{
					return 0;
				}

				set
				{
				}
			}

			public DataBindingType DataBindingType => DataBindingType.Complex;
			public object Control => null;
			public bool Equals(TreeListInfo other) => other != null && ReferenceEquals(other.gridView, gridView);
			public override bool Equals(object obj) => Equals(obj as TreeListInfo);
			public override int GetHashCode() => gridView.GetHashCode();
		}

		private static readonly Func<TreeListColumn, IControlInfo> createColumnInfo = column => new ColumnInfo(column);
		private readonly Gui.IBindingSource bindingSource;
		/// <summary>
		/// Created on the first call to GetAllControlInfos and reused afterwards, so no new
		/// delegate is made on each call.
		/// </summary>
		private Func<TreeList, IEnumerable<IControlInfo>> createViewInfo;
		internal TreeListControlInfoProvider(Gui.IBindingSource bindingSource)
		{
			this.bindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));
		}

		private IEnumerable<TreeList> GetAllBoundTreeLists()
		{
			// Get all tree lists on current container (form, user control, ...)
			// No possibility to route through forms here, because the data source
			// is always the binding source of the respective form.
			var container = bindingSource.ContainerControl as Control;

			// A binding source whose container is not a Control yields no tree lists.
			if (container == null)
				return Array.Empty<TreeList>();

			return container.GetControlsOfType<TreeList>(IsProviderResponsibleFor);
		}

		internal bool IsProviderResponsibleFor(TreeList treeList)
		{
			if (!ReferenceEquals(treeList.DataSource, bindingSource))
				return false;

			if (treeList.OptionsBehavior.ReadOnly || !treeList.OptionsBehavior.Editable)
				return false;

			return treeList.Columns
				.OfType<TreeListColumn>()
				.Any(column => column.UnboundType == UnboundColumnType.Bound &&
								!column.OptionsColumn.ReadOnly &&
								column.OptionsColumn.AllowEdit);
		}

		private IEnumerable<IControlInfo> CreateTreeListInfo(TreeList columnView)
		{
			// Unlike IsProviderResponsibleFor, this includes read-only bound columns; unbound
			// columns are still left out.
			return columnView.Columns
				.OfType<TreeListColumn>()
				.Where(column => column.UnboundType == UnboundColumnType.Bound)
				.Select(createColumnInfo)
				.Concat(new TreeListInfo(columnView, bindingSource));
		}

		public IEnumerable<IControlInfo> GetAllControlInfos()
		{
			if (createViewInfo == null)
				createViewInfo = CreateTreeListInfo;

			return GetAllBoundTreeLists().SelectMany(createViewInfo);
		}
	}
}
