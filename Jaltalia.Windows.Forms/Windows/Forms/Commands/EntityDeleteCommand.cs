/*
 * Deletes the current business entity of the bound ViewModelBindingSource. OnExecuting first lets
 * ConfirmDeleteEntityByUser veto the run. OnExecute then discards pending edits, through the view
 * model if there is one and directly on the binding source otherwise, and only then calls
 * DeleteBusinessEntity. OnExecuted can close the form afterwards. The command is ready only when
 * there is a current entity that is not read-only, and the permission check asks for Delete rather
 * than the Edit right that EntityCommandBase requires.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> zum Löschen von <see cref="IBusinessEntity"/>s
    /// </summary>
    [ToolboxItem(false)]
    public sealed class EntityDeleteCommand : EntityCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        public EntityDeleteCommand()
        {
            // Sets the display defaults. Both shortcuts start as the DefaultValue constants, so a
            // fresh instance matches what the designer treats as unchanged.
            Text = CommandResources.EntityDelete;
            Tooltip = CommandResources.EntityDeleteTooltip;
            DefaultImage = FormImages.ImageDelete;
            DefaultLargeImage = FormImages.ImageDelete32;
            ShortcutKeys = DefaultShortcut;
            SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        #endregion

        /// <inheritdoc />
        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys
        {
            // This override exists only to attach this class's designer attributes; getting and
            // setting go straight to the base.
            get => base.ShortcutKeys;
            set => base.ShortcutKeys = value;
        }

        /// <inheritdoc />
        [Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(SecondaryDefaultShortcut)]
        public sealed override Keys SecondaryShortcutKeys
        {
            get => base.SecondaryShortcutKeys;
            set => base.SecondaryShortcutKeys = value;
        }

        /// <summary>
        /// bestimmt, ob das Zielfenster nach der Ausführung geschlossen werden soll - nur für VMInternalForm
        /// </summary>
        [Description("Nach der Ausführung automatisch das Formular schließen.")]
        [DefaultValue(false)]
        [Category("Behavior")]
        public bool CloseFormAfterExecute { get; set; }

        #region Internal Fields

        /// <summary>
        /// Delete has no shortcut unless ShortcutKeysManager supplies one in
        /// InitializeDomainSpecificPropertiesCore.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.None;

        internal const Keys SecondaryDefaultShortcut = Keys.None;

        #endregion

        #region Protected Overrides

        /// <inheritdoc/>
        protected override void InitializeDomainSpecificPropertiesCore()
        {
            // The base runs first, then the configured shortcuts overwrite the Keys.None defaults
            // from the constructor.
            base.InitializeDomainSpecificPropertiesCore();

            ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.EntityDelete;
            SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.EntityDelete;
        }

        /// <inheritdoc/>
        protected internal sealed override void OnExecuting(CancelEventArgs e)
        {
            // Because || short-circuits, the user is asked to confirm only if nothing earlier has
            // already cancelled. A false answer sets Cancel.
            base.OnExecuting(e);
            e.Cancel = e.Cancel || !BindingSourceChecked.ConfirmDeleteEntityByUser();
        }

        /// <inheritdoc/>
        protected sealed override void OnExecute(ExecuteEventArgs e)
        {
            base.OnExecute(e);
            if (HasViewModel)
            {
                // Pending edits are dropped before the delete. With a view model this goes through
                // TryCancelPendingEdits; without one, the binding source's CancelEdit is used
                // directly.
                ViewModelChecked.TryCancelPendingEdits(null);
            }
            else
            {
                BindingSourceChecked.CancelEdit();
            }
            BindingSourceChecked.DeleteBusinessEntity(false);
        }

        /// <inheritdoc/>
        protected override void OnExecuted(ExecuteEventArgs e)
        {
            base.OnExecuted(e);
            // CloseFormAfterExecute has no effect when no view model is present.
            if (HasViewModel && CloseFormAfterExecute)
            {
                ViewModelChecked.TryCloseForm();
            }
        }

        /// <inheritdoc/>
        protected internal sealed override bool IsTargetReady => base.IsTargetReady && BusinessEntity is { IsReadOnly: false };

        /// <inheritdoc/>
        protected internal override EntityPermission RequiredPermission => EntityPermission.Delete;

        #endregion
    }
}
