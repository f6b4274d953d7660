/*
 * Removes the current item of a BindingSource, optionally after a confirmation dialog. The
 * shortcuts start as Keys.None, and InitializeDomainSpecificPropertiesCore replaces them with the
 * RemoveCurrent entries of ShortcutKeysManager. IsTargetReady requires that removal is allowed,
 * that the position is valid and that the list is editable in the GUI. OnExecuting may veto the
 * run. OnExecute first cancels pending edits and removes the row itself only if that left the
 * count unchanged.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Message;
using Jaltalia.Security;
using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
    [ToolboxItem(false)]
    public sealed class RemoveCurrentCommand : BindingSourceCommandBase
    {
        internal const Keys DefaultShortcut = Keys.None;
        internal const Keys SecondaryDefaultShortcut = Keys.None;
        public RemoveCurrentCommand()
            : base()
        {
            this.Text = CommandResources.BindingSourceRemoveCurrent;
            this.Tooltip = CommandResources.BindingSourceRemoveCurrentTooltip;
            this.DefaultImage = FormImages.ImageRemove;
            this.DefaultLargeImage = FormImages.ImageRemove32;
            this.ShortcutKeys = DefaultShortcut;
            this.SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        protected sealed override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();
            ShortcutKeys = ShortcutKeysManager.Primary.RemoveCurrent;
            SecondaryShortcutKeys = ShortcutKeysManager.Secondary.RemoveCurrent;
        }

        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys { get => base.ShortcutKeys; set => base.ShortcutKeys = value; }

        [Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(SecondaryDefaultShortcut)]
        public sealed override Keys SecondaryShortcutKeys { get => base.SecondaryShortcutKeys; set => base.SecondaryShortcutKeys = value; }

        [Description("Vor dem Ausführen des Commands eine Sicherheitsabfrage stellen.")]
        [DefaultValue(false)]
        [Category("Behavior")]
        public bool ConfirmDelete { get; set; } = false;
        #region Beziehungen
        #endregion Beziehungen

        /// <summary>
        /// Position -1, as with an empty list, and any position at or past Count both disable the
        /// command, so RemoveCurrent always has a row.
        /// </summary>
        protected internal sealed override bool IsTargetReady => base.IsTargetReady && BindingSourceChecked.AllowRemove && BindingSourceChecked.Position >= 0 && BindingSourceChecked.Position < BindingSourceChecked.Count && !IsListReadOnlyInGui;

        protected internal sealed override void OnExecuting(System.ComponentModel.CancelEventArgs e)
        {
            if (ConfirmDelete)
            {
                // The current item appears in the message through its string form; answering
                // DoNotDelete, which is also passed as the last argument, cancels execution.
                if (MessageManager.Show<DeleteObjectDecision>(string.Format(FormMessages.DeleteEntity, BindingSourceChecked.Current), FormMessages.Delete, JaltaliaMessageIcon.Question, DeleteObjectDecision.DoNotDelete) == DeleteObjectDecision.DoNotDelete)
                {
                    e.Cancel = true;
                }
            }
            // The base runs after e.Cancel may have been set, so it sees the user's choice.
            base.OnExecuting(e);
        }
        protected sealed override void OnExecute(ExecuteEventArgs e)
        {
            base.OnExecute(e);

            // Cancelling an uncommitted new row drops it from the list, so Count shrinks, for
            // example from 5 to 4, and nothing more is removed.
            int oldCount = BindingSourceChecked.Count;
            if (HasViewModel)
            {
                ViewModelChecked.TryCancelPendingEdits(BindingSourceChecked);
            }
            else
            {
                BindingSourceChecked.CancelEdit();
            }

            // When the counts are equal, no new row was discarded and the existing current row is
            // removed instead.
            if (oldCount == BindingSourceChecked.Count)
            {
                // Wenn ein "Neu"-Datensatz abgebrochen wurde, kommt es zur Formatierung des temporären neuen Datensatzes.
                // Die Position ist damit nicht länger -1.
                BindingSourceChecked.RemoveCurrent();
                if (HasViewModel)
                {
                    // After the removal, the view model clears empty rows from the same source.
                    ViewModelChecked.RemoveEmptyRows(BindingSourceChecked);
                }
            }
        }
        /// <summary>
        /// Removal requires Edit permission on the entity.
        /// </summary>
        internal override EntityPermission RequiredPermission => EntityPermission.Edit;
    }
}
