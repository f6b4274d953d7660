/*
 * Reloads the current business entity and then refreshes the grids of the view model. The
 * permission check is overridden to always pass. Readiness needs a current item plus a DataContext
 * without unsaved changes.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> refresht die gebundene Business Entity
    /// </summary>
    [ToolboxItem(false)]
    public sealed class EntityRefreshCommand : EntityCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        public EntityRefreshCommand()
        {
            Text = CommandResources.EntityRefresh;
            Tooltip = CommandResources.EntityRefreshTooltip;
            DefaultImage = FormImages.ImageRefresh;
            DefaultLargeImage = FormImages.ImageRefresh32;
            ShortcutKeys = DefaultShortcut;
            // Both shortcuts equal their DefaultValue constants here, before configuration
            // replaces them.
            SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        #endregion

        /// <inheritdoc />
        protected sealed override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();

            // Configured refresh shortcuts overwrite the F5 default after the base has
            // initialized.
            ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.EntityRefresh;
            SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.EntityRefresh;
        }

        /// <inheritdoc />
        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys
        {
            // This override only carries the designer attributes; the base stores the value.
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

        #region Internal Fields

        /// <summary>
        /// F5 alone, with no modifier.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.F5;

        internal const Keys SecondaryDefaultShortcut = Keys.None;

        #endregion

        #region Protected Overrides

        /// <inheritdoc />
        protected override void OnExecute(ExecuteEventArgs e)
        {
            // GuiEditable is set before the base handler so the event args already name the
            // target.
            e.GuiEditable = BusinessEntity;
            base.OnExecute(e);
            // The entity is refreshed first, then the grids, so the grids display the reloaded
            // data.
            BusinessEntity.Refresh();
            ViewModelChecked.TryRefreshGrids();
        }

        /// <inheritdoc />
        protected override bool HasPermission => true;

        /// <inheritdoc />
        protected internal sealed override bool IsTargetReady => base.IsTargetReady && !(BindingSourceChecked.DataContext?.HasChanges ?? true);

        #endregion
    }
}
