using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Message;
using Jaltalia.Windows.Forms;
using Jaltalia.Windows.Forms.EntitySupport;

namespace Jaltalia.ComponentModel.Internal
{
	/// <summary>
	/// This class tries to close all forms other than the given main form
	/// </summary>
	public class FormCloser
	{
		/// <summary>
		/// initializes a new instance of <see cref="FormCloser"/>
		/// </summary>
		/// <param name="mainForm">application's main form</param>
		public FormCloser(Form mainForm)
			=> MainForm = mainForm;

		/// <summary>
		/// gets the main form
		/// </summary>
		protected Form MainForm { get; }

		/// <summary>
		/// closes all pseudo forms and all other forms except the main form, asking the user for confirmation if such forms are open
		/// </summary>
		/// <returns><c>true</c> when the forms were closed or none were open</returns>
		public bool TryCloseAllForms()
			=> TryCloseAllFormsCore(silent: false, out _);

		/// <summary>
		/// closes all pseudo forms and all other forms except the main form, prompting <b>no</b> message at all
		/// </summary>
		/// <returns><c>true</c></returns>
		public bool TryCloseAllFormsSilent()
			=> TryCloseAllFormsCore(silent: true, out _);

		/// <summary>
		/// closes all pseudo forms and all other forms except the main form, asking the user for confirmation if such forms are open
		/// </summary>
		/// <param name="openForms">all previously open forms</param>
		/// <returns><c>true</c> when the forms were closed or none were open</returns>
		public bool TryCloseAllForms([NotNull] out List<Form> openForms)
			=> TryCloseAllFormsCore(silent: false, out openForms);

		/// <summary>
		/// Pseudo forms are closed first and without asking, so the question only counts real
		/// windows and leftover popups don't stay open.
		/// </summary>
		private bool TryCloseAllFormsCore(bool silent, [NotNull] out List<Form> openForms)
		{
			// first, close all pseudo forms (popup edits, app menu forms, ...)
			GetPseudoForms().ForEach(form => form.Close());

			//clear the form cache
			AttributeBasedFormProvider.ClearFormCache();

			// all remaining forms except the main form
			openForms = GetOpenForms();

			// no open forms?
			if (openForms.Count == 0)
				return true;

			//still open forms?
			if (!silent)
			{
				//ask the user whether all windows should be closed
				var decision = MessageManager.Show(FormMessages.ShouldCloseAllWindows, FormMessages.ShouldCloseAllWindowsTitle, JaltaliaMessageIcon.Question, CloseAllWindowsDecision.Close);
				// Any answer other than Close cancels everything and leaves every window open.
				if (decision != CloseAllWindowsDecision.Close)
					return false;
			}

			//if silent or the user explicitly wants to close, close all forms
			openForms.ForEach(form => form.Close());

			//re-activate the application's main form
			MainForm.Activate();
			return true;
		}

		private List<Form> GetPseudoForms()
			=> System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(IsPseudoForm).ToList();

		/// <summary>
		/// Determines whether the given form is a simple pseudo form but no actual connected view;
		/// examples: AppMenuForm, PopupLookUpEditForm, PopupDateEditForm, SuperToolTipWindow
		/// </summary>
		protected virtual bool IsPseudoForm(Form form) => form is DevExpress.XtraBars.Forms.AppMenuForm
																	|| form is DevExpress.XtraEditors.Popup.PopupLookUpEditForm
																	|| form is DevExpress.XtraEditors.Popup.PopupDateEditForm
																	|| form is DevExpress.Utils.SuperToolTipWindow;

		/// <summary>
		/// The main form is excluded, so with only the main form open the method returns true at
		/// once.
		/// </summary>
		private List<Form> GetOpenForms() => System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(form => form != MainForm).ToList();
	}
}
