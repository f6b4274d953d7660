/*
 * Finds the bar edit items held in fields of the binding source's container control and exposes
 * their data bindings to this binding source as control infos. Items are found by reflecting over
 * the container's fields. Each item is then paired with each of its bindings, keeping only those
 * whose data source is this binding source and whose update mode is not Never. Each pair is
 * wrapped in a BarEditItemInfo, which reads and writes the item's read-only state and, for text
 * editors, its maximum length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Jaltalia.Gui;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Interfaces;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class BarEditItemControlInfoProvider : IControlInfoProvider
	{
		private readonly IBindingSource bindingSource;

		internal BarEditItemControlInfoProvider(IBindingSource bindingSource) =>
			this.bindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));

		private bool IsProviderResponsibleFor(Binding binding) =>
			binding != null &&
			binding.DataSource == bindingSource &&
			binding.DataSourceUpdateMode != DataSourceUpdateMode.Never;

		/// <summary>
		/// Yields one tuple per qualifying binding, so an item with two matching bindings appears
		/// twice. A null control yields nothing.
		/// </summary>
		private IEnumerable<(Binding binding, BarEditItem barEditItem)> GetBarEditItems(Control control) =>
			control != null
				? GetBarEditItemsCore(control).SelectMany(barEditItem => barEditItem.DataBindings.OfType<Binding>(),
														  (barEditItem, binding) => new {barEditItem, binding})
												.Where(b => IsProviderResponsibleFor(b.binding))
												.Select(b => (b.binding, b.barEditItem))
				: Array.Empty<(Binding, BarEditItem)>();

		/// <summary>
		/// Reads every field that GetFieldInfos reports for BarEditItem from the control instance;
		/// null values and values of other types are dropped by OfType.
		/// </summary>
		private static IEnumerable<BarEditItem> GetBarEditItemsCore(Control control) =>
			control.GetType()
				   .GetFieldInfos(typeof(BarEditItem), true)
				   .Select(field => field.GetValue(control))
				   .OfType<BarEditItem>();

		public IEnumerable<IControlInfo> GetAllControlInfos()
		{
			// Without a Control container there are no fields to scan. The result is lazy, so
			// fields are read only when it is enumerated.
			if (!(bindingSource.ContainerControl is Control container))
				return Array.Empty<IControlInfo>();

			return GetBarEditItems(container).Select(item => new BarEditItemInfo(item.binding, item.barEditItem));
		}

		[System.Diagnostics.DebuggerDisplay("{MemberName} - IsReadOnly: {IsReadOnly}")]
		private sealed class BarEditItemInfo : IControlInfo, IEquatable<BarEditItemInfo>, ITooltipExtender
		{
			private readonly Binding binding;
			private readonly BarEditItem barEditItem;
			private readonly RepositoryItemTextEdit textEdit;

			internal BarEditItemInfo(Binding binding, BarEditItem barEditItem)
			{
				this.binding = binding;
				this.barEditItem = barEditItem;

				textEdit = barEditItem.Edit as RepositoryItemTextEdit;
			}

			public string MemberName => binding.BindingMemberInfo.BindingField;

			public bool IsReadOnly
			{
				get => barEditItem.ReadOnly;
				set
				{
					if (IsReadOnly == value) return;
					barEditItem.ReadOnly = value;
				}
			}

			public int MaxLength
			{
				// Reports 0 and ignores writes when the item's editor is not a
				// RepositoryItemTextEdit.
				get => textEdit?.MaxLength ?? 0;
				set
				{
					if (textEdit != null)
						textEdit.MaxLength = value;
				}
			}

			public DataBindingType DataBindingType => DataBindingType.Simple;

			public object Control => barEditItem;

			public override bool Equals(object obj) => Equals(obj as BarEditItemInfo);

			/// <summary>
			/// Identity is the bar edit item alone, so two infos built from different bindings of
			/// one item compare equal.
			/// </summary>
			public bool Equals(BarEditItemInfo other) => other != null && other.barEditItem == barEditItem;

			public override int GetHashCode() => barEditItem.GetHashCode();

			public void ExtendTooltip() => TooltipExtender.Extend(binding, barEditItem);
		}
	}
}
