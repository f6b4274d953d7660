/*
 * Picks one of three shared accessor pairs for a control's type and caches the choice by type
 * handle, so the type checks run once per type. TextEdit is tested before TextBoxBase; any other
 * type gets the no-op pair. A null control reports 0 and is ignored by the setter.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Windows.Forms.Internal
{
	/// <summary>
	/// Resolves the maximum text length per control type (DevExpress text edits and text boxes); other controls report 0
	/// (no limit) and ignore the setter.
	/// </summary>
	internal sealed class MaxLengthInformation
	{
		/// <summary>
		/// Keyed by the runtime type handle; on a miss, GetCore computes the entry.
		/// </summary>
		private static readonly ICacheDictionary<RuntimeTypeHandle, MaxLengthInformation> maxLengthInfos = new CacheDictionary<RuntimeTypeHandle, MaxLengthInformation>();
		/// <summary>
		/// Reports 0 and discards any value that is set.
		/// </summary>
		private static readonly MaxLengthInformation notSupported = new MaxLengthInformation(control => 0, (control, value) => { });
		private static readonly MaxLengthInformation textEditSupport = new MaxLengthInformation(control => ((TextEdit)control).Properties.MaxLength, (control, value) => ((TextEdit)control).Properties.MaxLength = value);
		private static readonly MaxLengthInformation textBoxSupport = new MaxLengthInformation(control => ((TextBoxBase)control).MaxLength, (control, value) => ((TextBoxBase)control).MaxLength = value);

		private readonly Func<Control, int> getMaxLength;
		private readonly Action<Control, int> setMaxLength;

		private MaxLengthInformation(Func<Control, int> getMaxLength, Action<Control, int> setMaxLength)
		{
			this.getMaxLength = getMaxLength;
			this.setMaxLength = setMaxLength;
		}

		/// <summary>
		/// Returns 0 for null without touching the accessor.
		/// </summary>
		internal int GetMaxLength(Control control) => control == null ? 0 : getMaxLength(control);

		internal void SetMaxLength(Control control, int maxLength)
		{
			if (control != null)
				setMaxLength(control, maxLength);
		}

		private static MaxLengthInformation GetCore(RuntimeTypeHandle typeHandle)
		{
			Type type = Type.GetTypeFromHandle(typeHandle);
			// Any TextEdit subclass, DevExpress date and button edits included, uses
			// Properties.MaxLength.
			if (typeof(TextEdit).IsAssignableFrom(type))
				return textEditSupport;
			return typeof(TextBoxBase).IsAssignableFrom(type) ? textBoxSupport : notSupported;
		}

		internal static MaxLengthInformation Get(Control control)
		{
			// A null control maps straight to the no-op instance without a cache lookup.
			return control == null ? notSupported : maxLengthInfos.GetValue(control.GetType().TypeHandle, GetCore);
		}
	}
}
