/*
 * Creates a new business entity in the bound binding source and can optionally open it for editing
 * right away. OnExecute asks the binding source to create the entity and only then reads
 * BusinessEntity for the event args, so the args reflect Current after creation. The command is
 * ready whenever a binding source exists and its DataContext has no unsaved changes. The
 * permission check uses the Create right. Ctrl+N is the default shortcut until configured keys
 * replace it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> zum Erzeugen neuer <see cref="IBusinessEntity"/>s
    /// </summary>
    [ToolboxItem(false)]
    public sealed class EntityNewCommand : EntityCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        public EntityNewCommand()
        {
            // The constructor defaults match the DefaultValue attributes.
            // InitializeDomainSpecificPropertiesCore replaces the shortcuts later.
            Text = CommandResources.EntityNew;
            Tooltip = CommandResources.EntityNewTooltip;
            DefaultImage = FormImages.ImageDocumentNew;
            DefaultLargeImage = FormImages.ImageDocumentNew32;
            ShortcutKeys = DefaultShortcut;
            SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        #endregion

        /// <inheritdoc />
        protected override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();

            // Configured keys overwrite the Ctrl+N default after the base initialization.
            ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.EntityNew;
            SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.EntityNew;
        }

        /// <inheritdoc />
        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys
        {
            // This override only exists to carry this class's designer attributes.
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

        #region Protected Overrides

        /// <inheritdoc/>
        protected override void OnExecute(ExecuteEventArgs e)
        {
            base.OnExecute(e);
            // Creation comes first. BusinessEntity is read on the next line, after Current has
            // changed.
            BindingSourceChecked.CreateBusinessEntity();
            e.GuiEditable = BusinessEntity;
            // Edit is called with read-only false and no parameters.
            if (OpenAfterNew)
            {
                BindingSourceChecked.Edit(false, null);
            }
        }

        /// <inheritdoc/>
        protected internal sealed override bool IsTargetReady => BindingSource is { DataContext: not { HasChanges: true } };

        #endregion

        #region Public Properties

        /// <summary>
        /// Object nach dem Erstellen Anzeigen
        /// </summary>
        [DefaultValue(false)]
        [Description("Objekt nach dem Erstellen Anzeigen")]
        [Category("Misc")]
        [Browsable(true)]
        public bool OpenAfterNew { get; set; }

        #endregion

        #region Internal Fields

        /// <summary>
        /// Keys.N combined with the Control modifier, giving Ctrl+N.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.N | Keys.Control;

        internal const Keys SecondaryDefaultShortcut = Keys.None;

        #endregion

        #region Protected Overrides

        /// <inheritdoc />
        protected internal override EntityPermission RequiredPermission => EntityPermission.Create;

        #endregion
    }
}
