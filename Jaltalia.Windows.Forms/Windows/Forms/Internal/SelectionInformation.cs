/*
 * Reads and changes the caret position and selection of whichever control has keyboard focus,
 * found through the native GetFocus handle. For each control type it caches one of two shared
 * instances. TextBoxMaskBox and its subclasses get delegates to the mask-box selection members,
 * and every other type gets an instance that reports no support. Callers go through the static
 * SelectionStart and SelectAll, which pick the instance by type and forward to it.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Jaltalia.Collections.Concurrent;
using JaltaliaNativeMethods = Jaltalia.Windows.Forms.Runtime.InteropServices.Internal.NativeMethods;

namespace Jaltalia.Windows.Forms.Internal
{
	internal sealed class SelectionInformation
	{
		#region Static Members

		private static readonly Type textBoxMaskBoxType = typeof(TextBoxMaskBox);
		/// <summary>
		/// Caches the GetCore result per control type handle, so the assignability check is not
		/// redone on each call.
		/// </summary>
		private static readonly ICacheDictionary<RuntimeTypeHandle, SelectionInformation> selectionInfos = new CacheDictionary<RuntimeTypeHandle, SelectionInformation>();
		private static readonly SelectionInformation selectionNotSupported = new SelectionInformation(supportsSelection: false);
		private static readonly SelectionInformation textBoxMaskBoxSupport = new SelectionInformation(supportsSelection: true)
			{
				getSelectionStart = control => ((TextBoxMaskBox)control).MaskBoxSelectionStart,
				setSelectionStart = (control, selectionStart) => ((TextBoxMaskBox)control).MaskBoxSelectionStart = selectionStart,
				selectAll = control => ((TextBoxMaskBox)control).MaskBoxSelectAll(),
			};

		#endregion Static Members

		private Func<Control, int> getSelectionStart;
		private Action<Control, int> setSelectionStart;
		private Action<Control> selectAll;

		internal bool SupportsSelection { get; }

		private SelectionInformation(bool supportsSelection)
		{
			SupportsSelection = supportsSelection;
		}

		internal void SetSelectionStart(Control control, int selectionStart)
		{
			if (SupportsSelection && control != null)
				setSelectionStart(control, selectionStart);
		}

		internal int GetSelectionStart(Control control)
		{
			// Returns -1 when the control is null or its type has no selection support.
			if (!SupportsSelection || control == null)
				return -1;

			return getSelectionStart(control);
		}

		internal void SelectAll(Control control)
		{
			if (SupportsSelection)
				selectAll(control);
		}

		private static SelectionInformation GetCore(RuntimeTypeHandle typeHandle)
		{
			Type type = Type.GetTypeFromHandle(typeHandle);

			if (!textBoxMaskBoxType.IsAssignableFrom(type))
				return selectionNotSupported;

			return textBoxMaskBoxSupport;
		}

		internal static SelectionInformation Get(Control control)
		{
			// A null control, as when focus is outside any WinForms control, maps to the
			// unsupported instance.
			if (control == null)
				return selectionNotSupported;

			return selectionInfos.GetValue(control.GetType().TypeHandle, GetCore);
		}

		private static Control GetFocusedControl()
		{
			IntPtr handle = JaltaliaNativeMethods.GetFocus();

			if (handle == IntPtr.Zero)
				return null;

			// Control.FromHandle gives null for a window not owned by a WinForms control, which
			// then takes the unsupported path.
			return Control.FromHandle(handle);
		}

		internal static int SelectionStart
		{
			get
			{
				var control = GetFocusedControl();

				return Get(control).GetSelectionStart(control);
			}
			set
			{
				var control = GetFocusedControl();

				Get(control).SetSelectionStart(control, value);
			}
		}

		internal static void SelectAll()
		{
			var control = GetFocusedControl();

			Get(control).SelectAll(control);
		}
	}
}
