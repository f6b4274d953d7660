/*
 * Caches one read-only accessor pair per control type, chosen in a fixed order. BaseEdit comes
 * first, then TextBoxBase, then a writable public bool property named ReadOnly found through
 * TypeDescriptor. If none of these apply, Enabled is used inverted. A null control reads as not
 * read-only, and the setter ignores it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Windows.Forms.Internal
{
	/// <summary>
	/// Resolves read-only access per control type: DevExpress editors use Properties.ReadOnly, text boxes ReadOnly, other
	/// controls a public bool ReadOnly property if they have one, else Enabled.
	/// </summary>
	internal sealed class ReadOnlyInformation
	{
		private static readonly ICacheDictionary<RuntimeTypeHandle, ReadOnlyInformation> readOnlyInfos = new CacheDictionary<RuntimeTypeHandle, ReadOnlyInformation>();
		/// <summary>
		/// BaseEdit is checked first, so every DevExpress editor, TextEdit included, goes through
		/// Properties.ReadOnly.
		/// </summary>
		private static readonly ReadOnlyInformation baseEditSupport = new ReadOnlyInformation(control => ((BaseEdit)control).Properties.ReadOnly, (control, value) => ((BaseEdit)control).Properties.ReadOnly = value);
		private static readonly ReadOnlyInformation textBoxSupport = new ReadOnlyInformation(control => ((TextBoxBase)control).ReadOnly, (control, value) => ((TextBoxBase)control).ReadOnly = value);
		/// <summary>
		/// Fallback that inverts Enabled: setting read-only true disables the control, which also
		/// keeps it from taking focus or input.
		/// </summary>
		private static readonly ReadOnlyInformation enabledSupport = new ReadOnlyInformation(control => !control.Enabled, (control, value) => control.Enabled = !value);

		private readonly Func<Control, bool> getIsReadOnly;
		private readonly Action<Control, bool> setIsReadOnly;

		private ReadOnlyInformation(Func<Control, bool> getIsReadOnly, Action<Control, bool> setIsReadOnly)
		{
			this.getIsReadOnly = getIsReadOnly;
			this.setIsReadOnly = setIsReadOnly;
		}

		/// <summary>
		/// A null control is reported as not read-only.
		/// </summary>
		internal bool GetIsReadOnly(Control control) => control != null && getIsReadOnly(control);

		internal void SetIsReadOnly(Control control, bool isReadOnly)
		{
			if (control != null)
				setIsReadOnly(control, isReadOnly);
		}

		private static ReadOnlyInformation GetCore(RuntimeTypeHandle typeHandle)
		{
			Type type = Type.GetTypeFromHandle(typeHandle);
			if (typeof(BaseEdit).IsAssignableFrom(type))
				return baseEditSupport;
			if (typeof(TextBoxBase).IsAssignableFrom(type))
				return textBoxSupport;

			// The property is looked up by the exact name "ReadOnly"; it is used only if it has
			// type bool and can be written, otherwise Enabled is used.
			PropertyDescriptor property = TypeDescriptor.GetProperties(type)["ReadOnly"];
			if (property != null && property.PropertyType == typeof(bool) && !property.IsReadOnly)
				return new ReadOnlyInformation(control => (bool)property.GetValue(control), (control, value) => property.SetValue(control, value));

			return enabledSupport;
		}

		internal static ReadOnlyInformation Get(Control control)
		{
			// Get(null) returns the Enabled-based instance without a cache lookup.
			return control == null ? enabledSupport : readOnlyInfos.GetValue(control.GetType().TypeHandle, GetCore);
		}
	}
}
