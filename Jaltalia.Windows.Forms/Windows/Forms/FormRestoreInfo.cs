using System;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms;

namespace Jaltalia.Windows.Forms
{
	/// <summary>
	/// Holds the state of a form that is restored on disposal.
	/// </summary>
	internal sealed class FormRestoreInfo : IFormInfo, IDisposable
	{
		private bool formClosed;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FormRestoreInfo"/> class
		/// </summary>
		internal FormRestoreInfo()
		{
			// The parameterless constructor leaves Form null, so Dispose does nothing.
			PreviousWindow = IntPtr.Zero;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FormRestoreInfo"/> class
		/// </summary>
		/// <param name="form">form whose state is stored</param>
		/// <param name="previousWindow">handle of the previous window</param>
		internal FormRestoreInfo(Form form, IntPtr previousWindow)
		{
			Form = form;
			PreviousWindow = previousWindow;
			State = form.WindowState;
			Visible = form.Visible;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Ruft das <see cref="Form"/> ab.
		/// </summary>
		internal Form Form { get; private set; }

		/// <summary>
		/// Ruft das <see cref="PreviousWindow"/> ab.
		/// </summary>
		internal IntPtr PreviousWindow { get; }

		/// <summary>
		/// Ruft das <see cref="State"/> ab.
		/// </summary>
		internal FormWindowState State { get; }

		/// <summary>
		/// Ruft das <see cref="Visible"/> ab.
		/// </summary>
		internal bool Visible { get; }

		#endregion

		#region IFormInfo Members

		void IFormInfo.CloseForm()
		{
			if (Form != null && !Form.IsDisposed)
				Form.Close();

			// Marked closed even if the form was already disposed, so Dispose won't try to restore
			// a form that was meant to close.
			formClosed = true;
		}

		void IDisposable.Dispose()
		{
			if (Form == null)
				return;

			// A closed, disposed or handle-less form cannot be restored; only the reference is
			// dropped, so a later Dispose returns right away.
			if (formClosed || Form.IsDisposed || !Form.IsHandleCreated)
			{
				Form = null;
				return;
			}

			FormStateSnapshot.RestoreForm(this);
		}

		#endregion
	}
}
