/*
 * Manages the z-order and visibility of top-level forms through Win32 window positioning. Most
 * changes are batched with BeginDeferWindowPos/EndDeferWindowPos, so they apply together. An
 * instance is a snapshot. Its constructor hides every other visible unowned, unparented form, and
 * RestoreWindows shows them again and stacks them directly beneath the main form. The static
 * BringToFront/RestoreForm pair raises a single form, then later puts it back after its recorded
 * previous window, with its earlier visibility and minimized state.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Jaltalia.Windows.Forms.Runtime.InteropServices;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;

#endregion

namespace Jaltalia.Windows.Forms
{
	public sealed class FormStateSnapshot
	{
		private const SetWindowPosFlags noMoveSize =
			SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE;

		private const SetWindowPosFlags noMoveSizeNA =
			SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE |
			SetWindowPosFlags.SWP_NOACTIVATE;

		/// <summary>
		/// Combined with show or hide, these flags change only visibility: position, size, z-order
		/// and activation all stay as they are.
		/// </summary>
		private const SetWindowPosFlags noMoveSizeZOrderNA =
			SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE |
			SetWindowPosFlags.SWP_NOZORDER | SetWindowPosFlags.SWP_NOACTIVATE |
			SetWindowPosFlags.SWP_NOOWNERZORDER;

		private readonly Form mainForm;
		private readonly List<Form> hiddenForms;

		internal FormStateSnapshot(Form mainForm)
		{
			this.mainForm = mainForm;

			// Visible top-level forms other than the main form, taken in Application.OpenForms
			// order and then reversed.
			hiddenForms =
				Application.OpenForms.OfType<Form>().
				Where(form => IsVisibleTopmostForm(form) && !ReferenceEquals(form, mainForm)).
				ToList();

			hiddenForms.Reverse();

			// Taking the snapshot hides the forms immediately.
			DoDeferWindowPos(SetWindowPosFlags.SWP_HIDEWINDOW);
		}

		internal static void BringTopLevelFormsToFront(
			IEnumerable<Form> forms,
			Form topmostForm)
		{
			// Forms that need reordering. They must belong to this thread (InvokeRequired false),
			// be visible and top-level, not be the target form, and not be minimized.
			List<IntPtr> omit =
				forms.Where(form => !form.InvokeRequired &&
									!ReferenceEquals(form, topmostForm) &&
									IsVisibleTopmostForm(form) &&
									form.WindowState != FormWindowState.Minimized).
				Select(form => form.Handle).
				ToList();

			if (omit.Count == 0)
				return;

			IntPtr hWnd = topmostForm.Handle;
			IntPtr insertAfter = hWnd;

			// The batch has one slot per collected form plus one for topmostForm itself.
			IntPtr handle = NativeMethods.BeginDeferWindowPos(omit.Count + 1);

			try
			{
				// Walks down the z-order from topmostForm. Each collected window met on the way is
				// inserted after the previously placed one, so the forms keep their relative order
				// but become contiguous under topmostForm. Example: the order Main, X, A, Y, B
				// with A and B collected becomes Main, A, B, X, Y. Windows above topmostForm are
				// never met, so the loop also ends when GetWindow reaches the end of the chain.
				do
				{
					hWnd = NativeMethods.GetWindow(new HandleRef(topmostForm, hWnd), GetWindowCommand.GW_HWNDNEXT);

					if (hWnd == IntPtr.Zero)
						break;

					if (omit.Remove(hWnd))
					{
						// DeferWindowPos returns the batch handle that the next call and
						// EndDeferWindowPos must use.
						handle = NativeMethods.DeferWindowPos(new HandleRef(topmostForm, handle), new HandleRef(topmostForm, hWnd), new HandleRef(topmostForm, insertAfter), 0, 0, 0, 0,
							SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOACTIVATE);

						insertAfter = hWnd;
					}
				} while (omit.Count > 0);

				// A default HandleRef is a zero insert-after window, which is HWND_TOP. Without
				// SWP_NOACTIVATE, this step also activates topmostForm.
				handle = NativeMethods.DeferWindowPos(new HandleRef(topmostForm, handle), new HandleRef(topmostForm, topmostForm.Handle), default(HandleRef), 0, 0, 0, 0,
							SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
			}
			finally
			{
				// In finally, so the batch is always ended, even if a call inside it throws.
				NativeMethods.EndDeferWindowPos(new HandleRef(topmostForm, handle));
			}
		}

		/// <summary>
		/// A null form yields an empty FormRestoreInfo. Otherwise the window just above the form
		/// (GW_HWNDPREV) is recorded, so RestoreForm can reinsert the form there.
		/// </summary>
		public static IFormInfo BringToFront(Form form)
		{
			if (form == null)
				return new FormRestoreInfo();

			FormRestoreInfo formRestoreInfo = new FormRestoreInfo(form, NativeMethods.GetWindow(new HandleRef(form, form.Handle), GetWindowCommand.GW_HWNDPREV));

			try
			{
				const SetWindowPosFlags flags = noMoveSize |
					SetWindowPosFlags.SWP_SHOWWINDOW;

				NativeMethods.SetWindowPos(new HandleRef(formRestoreInfo, form.Handle), default(HandleRef), 0, 0, 0, 0, flags);

				// The minimized state comes from the restore info, which was created before the
				// form was shown. OpenIcon then restores the window from its minimized state.
				if (formRestoreInfo.State == FormWindowState.Minimized)
					NativeMethods.OpenIcon(new HandleRef(formRestoreInfo, form.Handle));

				form.Activate();

				return formRestoreInfo;
			}
			catch (Exception)
			{
				((IDisposable)formRestoreInfo)?.Dispose();

				throw;
			}
		}

		internal static void RestoreForm(FormRestoreInfo formRestoreInfo)
		{
			// Win32 CloseWindow minimizes the window. It does not destroy it.
			if (formRestoreInfo.State == FormWindowState.Minimized)
				NativeMethods.CloseWindow(new HandleRef(formRestoreInfo, formRestoreInfo.Form.Handle));

			SetWindowPosFlags flags = noMoveSizeNA;

			if (!formRestoreInfo.Visible)
				flags |= SetWindowPosFlags.SWP_HIDEWINDOW;

			// Reinserts the form below its recorded predecessor without activating it. A zero
			// PreviousWindow means the top of the z-order.
			NativeMethods.SetWindowPos(new HandleRef(formRestoreInfo, formRestoreInfo.Form.Handle), new HandleRef(formRestoreInfo, formRestoreInfo.PreviousWindow), 0, 0, 0, 0, flags);
		}

		internal void RestoreWindows()
		{
			// The show batch runs first, because the restacking that follows only considers forms
			// that are Visible.
			DoDeferWindowPos(SetWindowPosFlags.SWP_SHOWWINDOW);
			BringTopLevelFormsToFront(hiddenForms, mainForm);
		}

		private void DoDeferWindowPos(SetWindowPosFlags flags)
		{
			int count = hiddenForms.Count;

			if (count == 0)
				return;

			flags |= noMoveSizeZOrderNA;

			IntPtr handle = NativeMethods.BeginDeferWindowPos(count);

			try
			{
				for (int ix = 0; ix < count; ix++)
				{
					// Forms whose handle has not been created are left out of the batch.
					if (hiddenForms[ix].IsHandleCreated)
						handle = NativeMethods.DeferWindowPos(new HandleRef(this, handle), new HandleRef(this, hiddenForms[ix].Handle), default(HandleRef), 0, 0, 0, 0, flags);
				}
			}
			finally
			{
				NativeMethods.EndDeferWindowPos(new HandleRef(this, handle));
			}
		}

		private static bool IsVisibleTopmostForm(Form form)
		{
			return form.Owner == null && form.Parent == null && form.IsHandleCreated && form.Visible;
		}
	}
}
