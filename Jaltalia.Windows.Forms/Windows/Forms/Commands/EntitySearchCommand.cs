/*
 * Lets the user search for a business entity and makes the result the current entity of the
 * binding source. OnExecute calls Search and puts the result into the event args. Only a non-null
 * result is passed to SetBusinessEntity, so an empty search leaves the binding source unchanged.
 * Readiness differs by binding source kind. A main (non-cascaded) source with a current entity
 * needs the view model to have no changes; without a current entity it only needs an entity type.
 * A cascaded source needs a current item, or an entity type plus a current parent record, and it
 * must allow changing the data member value.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;

namespace Jaltalia.Windows.Forms.Commands
{
    /// <summary>
    /// <see cref="ICommand"/> zum Suchen von <see cref="IBusinessEntity"/>s
    /// </summary>
    [ToolboxItem(false)]
    public sealed class EntitySearchCommand : EntityCommandBase
    {
        #region Constructors

        /// <summary>
        /// Konstruktor
        /// </summary>
        public EntitySearchCommand()
        {
            Text = CommandResources.EntitySearch;
            Tooltip = CommandResources.EntitySearchTooltip;
            DefaultImage = FormImages.ImageFind;
            DefaultLargeImage = FormImages.ImageFind32;
            ShortcutKeys = DefaultShortcut;
            // The shortcuts start at their DefaultValue constants.
            // InitializeDomainSpecificPropertiesCore replaces them later.
            SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        #endregion
        /// <inheritdoc />
        protected override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();

            // Configured search shortcuts overwrite the Ctrl+F default after the base has
            // initialized.
            ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.EntitySearch;
            SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.EntitySearch;
        }

        /// <inheritdoc />
        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys
        {
            // This override only exists for the designer attributes.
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
        /// Keys.F combined with the Control modifier, giving Ctrl+F.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.F | Keys.Control;

        internal const Keys SecondaryDefaultShortcut = Keys.None;

        #endregion

        #region Protected Overrides

        /// <inheritdoc />
        protected sealed override void OnExecute(ExecuteEventArgs e)
        {
            base.OnExecute(e);

            // The returned entity is also stored as GuiEditable, even when it is null.
            var newEntity = BindingSourceChecked.Search(null);
            e.GuiEditable = newEntity;

            // A null result leaves the binding source unchanged.
            if (newEntity != null)
            {
                BindingSourceChecked.SetBusinessEntity(newEntity, true);
            }
        }

        /// <inheritdoc />
        protected internal sealed override bool IsTargetReady
        {
            get
            {
                // Without a binding source, the helper properties below have nothing to inspect.
                if (BindingSource is null)
                    return false;

                // Main means not cascaded. The else branch therefore only sees cascaded sources,
                // so its IsCascaded test is always true there and the last condition reduces to
                // CanChangeDataMemberValue.
                if (IsMainBindingSource)
                {
                    // Example: a current entity plus unsaved view-model changes returns false, so
                    // a search cannot replace edited data.
                    if (HasCurrent)
                        return !HasChanges;
                    // With no current entity, the entity type alone decides. A type of null
                    // returns false.
                    return HasEntityType;
                }
                else
                {
                    // Im Gegensatz zur MainBindingSource muss hier die Instanz nicht justament
                    // änderbar sein, sonst kann nicht die Suche über einen Dialog angestoßen
                    // werden. Denn die Grids, die Search verwenden, passen sich so an, dass sie
                    // Readonly sind, wenn das Geübergebene Entity nicht änderbar ist.
                    return (HasCurrent || (HasEntityType && HasParentRecord))
                           && (!BindingSource.IsCascaded || BindingSource.CanChangeDataMemberValue);
                }
            }
        }

        /// <summary>
        /// True when the bound source has a current item.
        /// </summary>
        private bool HasCurrent => BindingSource?.Current is not null;

        /// <summary>
        /// True when the bound source knows its entity type.
        /// </summary>
        private bool HasEntityType => BindingSource?.BusinessEntityType is not null;

        private bool IsMainBindingSource => BindingSource is { IsCascaded: false };

        /// <summary>
        /// Non-cascaded sources return false. Cascaded ones read the parent's Current through
        /// DataSource cast to the WinForms BindingSource.
        /// </summary>
        private bool HasParentRecord => BindingSource?.IsCascaded ?? false ? ((System.Windows.Forms.BindingSource)BindingSource.DataSource)?.Current is not null : false;

        /// <summary>
        /// Without a view model this is always false, so the main-source case then only depends on
        /// HasCurrent.
        /// </summary>
        private bool HasChanges => HasViewModel && ViewModelChecked.HasChanges;

        #endregion
    }
}
