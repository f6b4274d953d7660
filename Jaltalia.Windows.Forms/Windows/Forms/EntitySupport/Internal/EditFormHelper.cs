/*
 * Puts entities into edit forms, shows those forms modal or modeless, and checks on closing
 * whether unsaved changes need a user decision. The Edit overloads configure the form's
 * MainViewModel before calling form.Show. HasPendingChanges decides whether MainFormClosing has to
 * ask the view model to save before the form may close.
 */
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;
using Jaltalia.Windows.Forms.Commands;
using Jaltalia.Windows.Forms.Controls;
using System;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    internal static class EditFormHelper
    {
        /// <summary>
        /// Windows message id sent when activation switches between applications.
        /// </summary>
        internal const int WM_ACTIVATEAPP = 0x001C;

        internal static void Edit(IJaltaliaEditFormInternal form, Jaltalia.Internal.IGuiEditable entity, bool showModal, bool isAlwaysReadOnly)
        {
            ViewModelBase viewModel = form.MainViewModel;

            // With no entity, only the read-only flag is applied and the view model keeps whatever
            // root it has.
            if (entity == null)
            {
                viewModel.IsAlwaysReadOnly = isAlwaysReadOnly;
            }
            else
            {
                viewModel.SetRootEntity((IBusinessEntity)entity, isAlwaysReadOnly: isAlwaysReadOnly);
            }

            form.Show(showModal);
        }

        internal static void Edit(IJaltaliaEditFormInternal form, Jaltalia.Internal.IGuiEditable entity, bool showModal, ViewModelBase dataContextMaster, bool takeDataContextOwnership)
        {
            ViewModelBase viewModel = form.MainViewModel;
            // Only a modeless form can take ownership: showModal true with
            // takeDataContextOwnership true gives false.
            takeDataContextOwnership &= !showModal; // Detail form gets ownership      

            // With neither an entity nor a master, the view model is left unchanged before
            // showing.
            if (entity != null)
            {
                viewModel.SetRootEntity((IBusinessEntity)entity, dataContextMaster, takeDataContextOwnership);
            }
            else if (dataContextMaster != null) // Model form with master data
            {
                viewModel.SetDataContext(dataContextMaster.DataContext, takeDataContextOwnership);
            }

            form.Show(showModal);
        }

        internal static void Show(Form form, bool showModal)
        {
            if (showModal)
            {
                form.ShowDialog();
            }
            else
            {
                form.Show();
            }
        }

        internal static bool HasPendingChanges<TForm>(TForm form) where TForm : Form, IJaltaliaEditFormInternal
        {
            if (form == null) return false;
            ViewModelBase viewModel;
            try
            {
                viewModel = form.MainViewModel;
            }
            catch (NotImplementedException)
            {
                return false;
            }

            if (viewModel == null || viewModel.WasDisposed || !viewModel.HasRootEntity || viewModel.IsAlwaysReadOnly) return false;

            // Posting edits still held in editors first makes them count in HasChanges.
            viewModel.TryPostPendingEdits();

            return viewModel.HasChanges;
        }

        /// <returns>TRUE wenn Schliessung ohne Nachfrage des Anwenders erfogen kann, FALSE wenn der Anwender dies noch vorher explizit ausschliesst, dann NICHT fortfahren.</returns>
        internal static bool MainFormClosing<TForm>(TForm form) where TForm : Form, IJaltaliaEditFormInternal
        {
            if (!HasPendingChanges(form)) return true;

            // The form is brought to front for the question; the snapshot is disposed after the
            // answer.
            using (IFormInfo formInfo = FormStateSnapshot.BringToFront(form))
            {
                // Frage "Änderungen jetzt bearbeiten?" immer stellen!
                bool result = form.MainViewModel.TryToSaveChanges();
                // Only a successful save or discard closes the form here; false leaves it open.
                if (result) formInfo.CloseForm();
                return result;
            }
        }

        internal static void RegisterCustomEditsInDesignMode()
        {
            // Registration happens only in the designer; at runtime this does nothing.
            if (EnvironmentHelper.IsDesignMode)
            {
                SelectorRepositoryItemLookupEdit.RegisterCustomEdit();
                JaltaliaRepositoryItemDateEdit.RegisterCustomEdit();
            }
        }
    }
}
