/*
 * Moves the current item of the bound list one place up. The constructor sets the text, images and
 * fallback shortcuts, and InitializeDomainSpecificPropertiesCore replaces those shortcuts with the
 * MoveUp entries of ShortcutKeysManager. IsTargetReady enables the command only when the current
 * row is not the first one. OnExecute swaps the current item with the item before it through
 * SwapListItems and then decrements the position.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
    [ToolboxItem(false)]
    public class MoveUpCommand : MoveCommandBase
    {
        /// <summary>
        /// Designer default for ShortcutKeys, matched by the DefaultValue attribute on the
        /// property.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.RButton | Keys.MButton | Keys.Space | Keys.Control;
        internal const Keys SecondaryDefaultShortcut = Keys.None;
        public MoveUpCommand()
            : base()
        {
            this.Text = CommandResources.MoveUp;
            this.Tooltip = CommandResources.MoveUpTooltip;
            this.DefaultImage = FormImages.ImageMoveUp;
            this.DefaultLargeImage = FormImages.ImageMoveUp32;
            this.ShortcutKeys = DefaultShortcut;
            this.SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        protected sealed override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();
            ShortcutKeys = ShortcutKeysManager.Primary.MoveUp;
            SecondaryShortcutKeys = ShortcutKeysManager.Secondary.MoveUp;
        }

        [Description("Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(DefaultShortcut)]
        [UpdatableProperty]
        public sealed override Keys ShortcutKeys { get => base.ShortcutKeys; set => base.ShortcutKeys = value; }

        [Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
        [DefaultValue(SecondaryDefaultShortcut)]
        public sealed override Keys SecondaryShortcutKeys { get => base.SecondaryShortcutKeys; set => base.SecondaryShortcutKeys = value; }

        #region Beziehungen
        #endregion Beziehungen

        /// <summary>
        /// Position 0 is excluded because no item lies above it, and an empty list fails too
        /// because its position is -1.
        /// </summary>
        protected internal sealed override bool IsTargetReady => base.IsTargetReady && BindingSourceChecked.Position > 0;

        protected override void OnExecute(ExecuteEventArgs e)
        {
            base.OnExecute(e);
            object listObject = BindingSourceChecked.Current;
            // Example: with Position 3 the current item is swapped with List[2], and afterwards
            // Position becomes 2.
            object swapListObject = BindingSourceChecked.List[BindingSourceChecked.Position - 1];
            SwapListItems(listObject, swapListObject);
            BindingSourceChecked.Position--;
        }
    }
}
