/*
 * Gathers the data bindings in a container's control tree that point at one binding source and can
 * write back, and wraps each in an info object. GetAllControlInfos starts from the source's
 * container and returns nothing when that container is not a Control. IterateBindings filters each
 * control's own bindings, then recurses into its child controls. Each wrapper looks up read-only
 * and max-length accessors for its bound control once, at construction, and uses them on every
 * later get and set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Gui;
using Jaltalia.Windows.Forms.Interfaces;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class DataBindingControlInfoProvider : IControlInfoProvider
	{
		private readonly IBindingSource bindingSource;

		internal DataBindingControlInfoProvider(IBindingSource bindingSource) =>
			this.bindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));

		public IEnumerable<IControlInfo> GetAllControlInfos()
		{
			if (!(bindingSource.ContainerControl is Control container))
				return Array.Empty<IControlInfo>();

			return IterateBindings(container).Select(binding => new BindingInfo(binding));
		}

		/// <summary>
		/// A binding qualifies only if it targets this exact source object and its update mode is
		/// not Never; null bindings are dropped.
		/// </summary>
		private bool IsProviderResponsibleFor(Binding binding) =>
			binding != null &&
			binding.DataSource == bindingSource &&
			binding.DataSourceUpdateMode != DataSourceUpdateMode.Never;

		/// <summary>
		/// Walks the control tree recursively, so nested containers are included.
		/// </summary>
		private IEnumerable<Binding> IterateBindings(Control control)
		{
			if (control == null)
				return Array.Empty<Binding>();

			var bindings = control.DataBindings;

			// The empty default keeps the Concat below valid when a control has no DataBindings
			// collection.
			var controlBindings = Array.Empty<Binding>() as IEnumerable<Binding>;
			if (bindings != null)
				controlBindings = bindings.Cast<Binding>().Where(IsProviderResponsibleFor);

			// Results are lazy and re-walk the tree every time they are enumerated.
			return controlBindings.Concat(control.Controls.Cast<Control>().SelectMany(IterateBindings));
		}

		[System.Diagnostics.DebuggerDisplay("{MemberName} - IsReadOnly: {IsReadOnly}")]
		private sealed class BindingInfo : IBindingInfo, IControlInfo, IEquatable<BindingInfo>, ITooltipExtender
		{
			private readonly ReadOnlyInformation readOnlyInformation;
			private readonly MaxLengthInformation maxLengthInformation;

			internal BindingInfo(Binding binding)
			{
				Binding = binding;

				// The accessors are resolved once per wrapper and then reused by the IsReadOnly
				// and MaxLength properties.
				readOnlyInformation = ReadOnlyInformation.Get(binding.Control);
				maxLengthInformation = MaxLengthInformation.Get(binding.Control);
			}

			public Binding Binding { get; }

			public object Control => Binding.Control;

			public DataBindingType DataBindingType => DataBindingType.Simple;

			public bool IsReadOnly
			{
				get => readOnlyInformation.GetIsReadOnly(Binding.Control);
				set
				{
					// Returning early leaves the control untouched when the value would not
					// change.
					if (IsReadOnly == value)
						return;

					readOnlyInformation.SetIsReadOnly(Binding.Control, value);
				}
			}

			public int MaxLength
			{
				get => maxLengthInformation.GetMaxLength(Binding.Control);
				// Unlike IsReadOnly, the setter writes through without comparing to the current
				// value first.
				set => maxLengthInformation.SetMaxLength(Binding.Control, value);
			}

			public string MemberName => Binding.BindingMemberInfo.BindingField;

			public override bool Equals(object obj) => Equals(obj as BindingInfo);

			/// <summary>
			/// Two infos are equal when they wrap the same binding; null is never equal.
			/// </summary>
			public bool Equals(BindingInfo other) => other?.Binding == Binding;

			/// <summary>
			/// The hash comes from the binding, as Equals does, so equal infos hash alike.
			/// </summary>
			public override int GetHashCode() => Binding.GetHashCode();

			public void ExtendTooltip() => TooltipExtender.Extend(Binding);
		}
	}
}
