/*
 * Lets the user cancel the view model's running background work from a command. The constructor
 * sets the text, images and fallback shortcuts, and InitializeDomainSpecificPropertiesCore
 * replaces those shortcuts with the DataContextRollback entries of ShortcutKeysManager.
 * IsTargetReady enables the command only while there is a cancellable token that has not been
 * cancelled yet and at least one background task is counted. OnExecute then asks the view model to
 * cancel.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Jaltalia.Diagnostics;
using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
    [ToolboxItem(false)]
    public sealed class CancelExecutionCommand : CommandBase
    {
        /// <summary>
        /// Designer default for ShortcutKeys; the DefaultValue attribute on the property refers to
        /// it, so a value equal to this one counts as unchanged.
        /// </summary>
        internal const Keys DefaultShortcut = Keys.LButton | Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.Shift;
        internal const Keys SecondaryDefaultShortcut = Keys.None;
        public CancelExecutionCommand()
            : base()
        {
            this.Text = CommandResources.Cancel;
            this.Tooltip = CommandResources.CancelTooltip;
            this.DefaultImage = FormImages.ImageCancelExecution;
            this.DefaultLargeImage = FormImages.ImageCancelExecution32;
            this.ShortcutKeys = DefaultShortcut;
            this.SecondaryShortcutKeys = SecondaryDefaultShortcut;
        }

        protected override void InitializeDomainSpecificPropertiesCore()
        {
            base.InitializeDomainSpecificPropertiesCore();
            ShortcutKeys = ShortcutKeysManager.Primary.DataContextRollback;
            SecondaryShortcutKeys = ShortcutKeysManager.Secondary.DataContextRollback;
        }

        /// <summary>
        /// A missing provider or view model falls back to CancellationToken.None, which cannot be
        /// canceled, so the command stays disabled; a token already cancelled or zero background
        /// tasks also disable it.
        /// </summary>
        protected internal override bool IsTargetReady => base.IsTargetReady && (CommandProvider?.ViewModel?.CurrentCancellationToken ?? CancellationToken.None).CanBeCanceled && !(CommandProvider?.ViewModel?.CurrentCancellationToken ?? CancellationToken.None).IsCancellationRequested && (CommandProvider?.ViewModel?.BackgroundTaskCount ?? 0) > 0;

        protected override void OnExecute(ExecuteEventArgs e)
        {
            // Cancel is requested before base.OnExecute runs.
            ViewModelChecked.Cancel();
            base.OnExecute(e);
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
    }
}
