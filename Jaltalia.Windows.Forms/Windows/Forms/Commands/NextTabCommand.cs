using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
	[ToolboxItem(false)]
	public sealed class NextTabCommand : TabCommandBase
	{
		/// <summary>
		/// None means no built-in key; real keys come from ShortcutKeysManager when domain
		/// properties are initialized.
		/// </summary>
		internal const Keys DefaultShortcut = Keys.None;
		internal const Keys SecondaryDefaultShortcut = Keys.None;

		public NextTabCommand()
		{
			Text = CommandResources.NavigateNext;

			DefaultImage = FormImages.ImageNavigateNext;
			DefaultLargeImage = FormImages.ImageNavigateNext32;
			ShortcutKeys = DefaultShortcut;
			SecondaryShortcutKeys = SecondaryDefaultShortcut;
		}

		protected sealed override void InitializeDomainSpecificPropertiesCore()
		{
			base.InitializeDomainSpecificPropertiesCore();

			// Runs after the constructor defaults, so the configured shortcuts override the None
			// values set there.
			ShortcutKeys = ShortcutKeysManager.Primary.NextTab;
			SecondaryShortcutKeys = ShortcutKeysManager.Secondary.NextTab;
		}

		protected override void OnExecute(ExecuteEventArgs e)
		{
			base.OnExecute(e);

			SelectNextTab(true);
		}

		/// <summary>
		/// Gets or sets the keys that can also be used as short cut.
		/// </summary>
		/// <value>The keys.</value>
		[Description("Tastenkürzel zum Ausführen des Commands")]
		[DefaultValue(DefaultShortcut)]
		[UpdatableProperty]
		public sealed override Keys ShortcutKeys
		{
			get { return base.ShortcutKeys; }
			set { base.ShortcutKeys = value; }
		}

		/// <summary>
		/// Gets or sets the secondary keys that can also be used as short cut.
		/// </summary>
		/// <value>The keys.</value>
		[Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
		[DefaultValue(SecondaryDefaultShortcut)]
		public sealed override Keys SecondaryShortcutKeys
		{
			get { return base.SecondaryShortcutKeys; }
			set { base.SecondaryShortcutKeys = value; }
		}

		/// <summary>
		/// base.IsTargetReady is checked first so EffectiveTarget is not null here. With 3 tabs and
		/// index 2, readiness depends on Wrap alone.
		/// </summary>
		protected internal sealed override bool IsTargetReady => base.IsTargetReady && (EffectiveTarget.SelectedIndex < EffectiveTarget.TabCount - 1 || Wrap);
	}
}
