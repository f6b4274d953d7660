/*
 * The Windows Forms application context that runs the main form, with an optional splash screen.
 * Its single static instance lets static helpers reach it. Initialize must run before Run: it sets
 * process-wide rendering options and suspends SyncInvokerObject, and the main form's first Shown
 * event resumes it. The context keeps form ownership in order. Forms are owned by the main form
 * once it is shown, and modal dialogs change ownership temporarily. Minimizing the main form hides
 * the other top-level forms through a FormStateSnapshot, and restoring it shows them again.
 * Closing the main form first asks the other ITopLevelForm windows whether it may close.
 */
#region Using Directives

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using DevExpress.Skins;
using DevExpress.Utils.Drawing.Helpers;

using Jaltalia.Diagnostics;
using Jaltalia.Reflection;
using Jaltalia.Runtime.InteropServices.Internal;
using Jaltalia.Windows.Forms.EntitySupport;
using Jaltalia.Windows.Forms.Internal;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;
using NativeMethods = Jaltalia.Windows.Forms.Runtime.InteropServices.Internal.NativeMethods;

#endregion

namespace Jaltalia.Windows.Forms
{
	public sealed class JaltaliaApplicationContext : ApplicationContext
	{
		/// <summary>
		/// Used by the static helpers, which do nothing while it is null.
		/// </summary>
		private static JaltaliaApplicationContext instance;

		private readonly int mainThreadId;
		private readonly Form mainForm;
		/// <summary>
		/// Records the active form when each modal loop starts. Each record is popped when that
		/// loop ends.
		/// </summary>
		private readonly FormStack modalStack = new FormStack();

		private Form splashScreen;
		private FormStateSnapshot snapshot;
		private bool isActive;

		private JaltaliaApplicationContext(Form mainForm) :
			this(mainForm, null)
		{
		}

		private JaltaliaApplicationContext(Form mainForm, Form splashScreen) :
			base(mainForm)
		{
			this.splashScreen = splashScreen;
			this.mainForm = mainForm;
			this.mainThreadId = Environment.CurrentManagedThreadId;

			mainForm.Shown += mainForm_Shown;
			mainForm.Resize += mainForm_Resize;
			mainForm.FormClosing += mainForm_FormClosing;

			if (splashScreen != null)
			{
				if (!splashScreen.Visible)
				{
					splashScreen.Show();
					splashScreen.Update();
				}

				// Calls the OpenForms collection's Remove method by name, taking the splash screen
				// out of Application.OpenForms.
				Application.OpenForms.Invoke("Remove", splashScreen);
			}

			Application.EnterThreadModal +=
				Application_EnterThreadModal;

			Application.LeaveThreadModal +=
				Application_LeaveThreadModal;

			mainForm.Owner = null;
			mainForm.TopMost = false;

			if (splashScreen != null)
				splashScreen.TopMost = false;

			instance = this;
		}

		protected sealed override void Dispose(bool disposing)
		{
			// Clearing the static instance turns ApplicationActivated and SetDefaultOwner into
			// no-ops.
			if (disposing)
				instance = null;

			base.Dispose(disposing);
		}

		private void DoApplicationActivated(bool activated, Form sender)
		{
			// Acts only when the state actually changes, so repeated activation messages do
			// nothing. On activation, every other visible top-level form is stacked beneath the
			// active form, or beneath sender when no form is active.
			if (isActive == activated)
				return;

			isActive = activated;

			if (isActive)
				FormStateSnapshot.BringTopLevelFormsToFront(Application.OpenForms.OfType<Form>(), Form.ActiveForm ?? sender);
		}

		protected sealed override void ExitThreadCore()
		{
			// Application.EnterThreadModal and LeaveThreadModal belong to the thread that
			// subscribed. So the handlers are removed only on that thread.
			if (mainThreadId == Environment.CurrentManagedThreadId)
			{
				Application.EnterThreadModal -= Application_EnterThreadModal;
				Application.LeaveThreadModal -= Application_LeaveThreadModal;
			}

			base.ExitThreadCore();
		}

		private void InitializeForm(Form form)
		{
			// Chooses an owner in this order: an ITopLevelForm stays unowned; otherwise the main
			// form; otherwise the first open form. With no open forms, the owner is left as it is.
			if (form is ITopLevelForm)
			{
				form.Owner = null;
			}
			else if (mainForm != null)
			{
				form.Owner = mainForm;
			}
			else if (Application.OpenForms.Count > 0)
			{
				form.Owner = Application.OpenForms[0];
			}
		}

		protected sealed override void OnMainFormClosed(object sender, EventArgs e)
		{
			// The handlers are detached before the base call ends the message loop.
			mainForm.Shown -= mainForm_Shown;
			mainForm.Resize -= mainForm_Resize;
			mainForm.FormClosing -= mainForm_FormClosing;

			base.OnMainFormClosed(sender, e);
		}

		void Application_EnterThreadModal(object sender, EventArgs e)
		{
			Form lastForm = Form.ActiveForm;

			// The form is pushed even when it is null, so every push is matched by the pop in
			// Application_LeaveThreadModal.
			modalStack.Push(lastForm);

			if (lastForm == null || lastForm.Owner != null || ReferenceEquals(lastForm, mainForm))
				return;

			// An active form that is unowned and not the main form is given the main form as owner
			// while a search form is showing.
			if (JaltaliaSearchForm.ShowingInstance != null)
				lastForm.Owner = mainForm;
		}

		void Application_LeaveThreadModal(object sender, EventArgs e)
		{
			// Pops the record for the modal loop that ended. Task.Yield defers giving lastForm
			// back its recorded owner until after the current handler has returned.
			async Task PopModalForm()
			{
				(Form lastForm, Form lastOwner) = modalStack.TryPop();

				if (lastForm != null && !ReferenceEquals(lastOwner, lastForm))
				{
					await Task.Yield();
					lastForm.Owner = lastOwner;
				}
			}

			ExceptionMonitor.TryAsync(PopModalForm);
		}

		void mainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Every open ITopLevelForm except the main form is asked in turn. Any false answer
			// cancels the close. The loop stops as soon as one form sets e.Cancel itself.
			var topLevelForms = Application.OpenForms.OfType<ITopLevelForm>().Where(form => !ReferenceEquals(form, mainForm)).ToList();

			bool close = true;

			foreach (ITopLevelForm form in topLevelForms)
			{
				close &= form.MainFormClosing(e);

				if (e.Cancel)
					break;
			}

			if (!close)
				e.Cancel = true;
		}

		void mainForm_Shown(object sender, EventArgs e)
		{
			// The Exchange takes the splash screen only once. Together with removing this handler,
			// it makes this startup work run a single time.
			Form localSplashScreen = Interlocked.Exchange(ref splashScreen, null);

			mainForm.Shown -= mainForm_Shown;
			mainForm.Update();

			foreach (Form form in Application.OpenForms.OfType<Form>())
			{
				if (ReferenceEquals(form, localSplashScreen))
					continue;

				// Every form except the splash screen becomes owned by the main form, unless it is
				// the main form or an ITopLevelForm. TopMost is also cleared on each of them.
				if (ReferenceEquals(form, mainForm) || form is ITopLevelForm)
					form.Owner = null;
				else
					form.Owner = mainForm;

				form.TopMost = false;
			}

			localSplashScreen?.Close();

			// Ends the suspension that Initialize started, once the main form is up.
			SyncInvokerObject.Suspended = false;
		}

		void mainForm_Resize(object sender, EventArgs e)
		{
			switch (mainForm.WindowState)
			{
				case FormWindowState.Normal:
				case FormWindowState.Maximized:
					// The snapshot is taken and cleared at the same time, so only one restore
					// happens even if several resize events arrive.
					Interlocked.Exchange(ref snapshot, null)?.RestoreWindows();
					break;

				case FormWindowState.Minimized:
					// Only the first resize into the minimized state takes a snapshot. Later ones
					// keep the original.
					if (snapshot == null)
						snapshot = new FormStateSnapshot(mainForm);

					break;

				default:
					// Any other window state throws.
					throw BasicExceptionBuilder.SwitchClauseDefaultError(mainForm.WindowState);
			}
		}

		public static void ApplicationActivated(bool activated, Form sender)
		{
			instance?.DoApplicationActivated(activated, sender);
		}

		public static void Initialize()
		{
			Initialize(UnhandledExceptionMode.CatchException);
		}

		public static void Initialize(UnhandledExceptionMode exceptionMode)
		{
			// Visual styles and text rendering are set here, so Initialize must run before any
			// window is created.
			Application.SetUnhandledExceptionMode(exceptionMode);

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// DevExpress form skins are enabled only when desktop composition is off.
			if (!NativeVista.IsCompositionEnabled())
				SkinManager.EnableFormSkins();

			SyncInvokerObject.Suspended = true;

			// Pumps pending messages before the caller goes on.
			Application.DoEvents();
		}

		public static void Run(Form mainForm, Form splashScreen)
		{
			if (mainForm == null)
				throw new ArgumentNullException(nameof(mainForm));

			if (splashScreen == null)
				throw new ArgumentNullException(nameof(splashScreen));

			// The splash screen overload requires both forms. The new context becomes the static
			// instance before the message loop starts.
			Application.Run(instance = new JaltaliaApplicationContext(mainForm, splashScreen));
		}

		public static void Run(Form mainForm)
		{
			if (mainForm == null)
				throw new ArgumentNullException(nameof(mainForm));

			Application.Run(instance = new JaltaliaApplicationContext(mainForm));
		}

		internal static void SetDefaultOwner(Form form)
		{
			instance?.InitializeForm(form);
		}

		public static void ActivateForm(Form form)
		{
			if (form == null)
				return;

			// Brings the form to the foreground and restores it if minimized. Pending messages are
			// processed after Activate, so the activation takes effect before Focus.
			NativeMethods.SetForegroundWindow(form);

			if (form.WindowState == FormWindowState.Minimized)
				NativeMethods.OpenIcon(new HandleRef(form, form.Handle));

			form.Activate();
			Application.DoEvents();
			form.Focus();
		}
	}
}
