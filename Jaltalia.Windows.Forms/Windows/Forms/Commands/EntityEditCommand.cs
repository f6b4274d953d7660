/*
 * Opens the current business entity for editing. OnExecute stores the entity in the event args
 * before the base handler runs. It then calls Edit on the binding source with the IsAlwaysReadOnly
 * flag and the lazily created Parameters collection. Readiness and permission come unchanged from
 * EntityCommandBase: a current item must exist, and the Edit right is checked against it. The
 * Ctrl+B default shortcut is replaced by the configured keys in
 * InitializeDomainSpecificPropertiesCore.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> zum Editieren von <see cref="IBusinessEntity"/>s
    /// </summary>
    [ToolboxItem(false)]
    public sealed class EntityEditCommand : EntityCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        public EntityEditCommand()
        {
            // The shortcut values here equal the DefaultValue attributes, so the designer does not
            // serialize them.
            Text = CommandResources.EntityEdit;
            Tooltip = CommandResources.EntityEditTooltip;
            DefaultImage = FormImages.ImageDocumentEdit;
            DefaultLargeImage = FormImages.ImageDocumentEdit32;
            ShortcutKeys = DefaultShortcut;
            SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        #endregion

        /// <inheritdoc />
        protected override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();

            // Replaces the constructor defaults with the configured edit shortcuts once the base
            // initialization has run.
            ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.EntityEdit;
            SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.EntityEdit;
        }

        /// <inheritdoc />
        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys
        {
            // This override only carries the designer attributes with this class's default; the
            // value lives in the base.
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
        /// bestimmt, ob das Zielfenster readonly sein soll
        /// </summary>
        [DefaultValue(false)]
        [Description("bestimmt, ob das Zielfenster readonly sein soll")]
        [Localizable(false)]
        [Category("Behavior")]
        public bool IsAlwaysReadOnly { get; set; }

        /// <summary>
        /// Gibt die Parameter an, die der Anzeige übergeben werden sollen.
        /// Diese können z.B. in der Berichtsdefinition ausgewertet werden.
        /// </summary>
        [Description("bestimmt die Parameter, die der Anzeige übergeben werden sollen")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Localizable(false)]
        [Category("Behavior")]
        public ParameterCollection Parameters => LazyInitializer.EnsureInitialized(ref parameters);

        #region Internal Fields

        /// <summary>
        /// Combines the B key code with the Control modifier flag, giving Ctrl+B.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.B | Keys.Control;

        internal const Keys SecondaryDefaultShortcut = Keys.None;

        #endregion

        #region Private Fields

        /// <summary>
        /// Stays null until Parameters is first read. LazyInitializer.EnsureInitialized then
        /// creates it, so Edit never receives a null collection.
        /// </summary>
        private ParameterCollection parameters;

        #endregion

        #region Protected Overrides

        /// <inheritdoc/>
        protected override void OnExecute(ExecuteEventArgs e)
        {
            // This is set before base.OnExecute so the argument already carries the target. It
            // becomes null when Current is not an IBusinessEntity. A missing BindingSource makes
            // BusinessEntity throw NoNullAllowedException.
            e.GuiEditable = BusinessEntity;
            base.OnExecute(e);
            // Reading Parameters here creates the empty collection if no parameters were
            // configured.
            BindingSourceChecked.Edit(IsAlwaysReadOnly, Parameters);
        }

        #endregion
    }
}
