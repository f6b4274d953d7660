using System.ComponentModel;
using System.Windows.Forms;
using Jaltalia.Windows.Forms.Commands.Shortcuts;

namespace Jaltalia.Windows.Forms.Commands
{
	/// <summary>
	/// Command for moving the <see cref="BindingSourceCommandBase.BindingSource"/>'s current item down the stack (when sorted by a single column).
	/// </summary>
	[ToolboxItem(false)]
	public class MoveDownCommand : MoveCommandBase
	{
		/// <summary>
		/// Die Standardtaste oder Tastenkombination zum Ausführen des Commands.
		/// </summary>
		internal new const Keys DefaultShortcut = Keys.Control | Keys.Down;

		/// <summary>
		/// Die zweite Standardtaste oder Tastenkombination zum Ausführen des Commands.
		/// </summary>
		internal new const Keys SecondaryDefaultShortcut = Keys.None;

		public MoveDownCommand() 
		{
			Text = CommandResources.MoveDown;
			Tooltip = CommandResources.MoveDownTooltip;
			DefaultImage = FormImages.ImageMoveDown;
			DefaultLargeImage = FormImages.ImageMoveDown32;
			ShortcutKeys = Keys.Control | Keys.Down;
			SecondaryShortcutKeys = Keys.None;
		}

		protected sealed override void InitializeDomainSpecificPropertiesCore()
		{
			base.InitializeDomainSpecificPropertiesCore();
			ShortcutKeys = ShortcutKeysManager.Primary.MoveDown;
			SecondaryShortcutKeys = ShortcutKeysManager.Secondary.MoveDown;
		}

		/// <summary>
		/// Primäre Tastenkombination für die Aktion
		/// </summary>
		[Description("Tastenkürzel zum Ausführen des Commands")]
		[DefaultValue(Keys.Control | Keys.Down)]
		[UpdatableProperty]
		public sealed override Keys ShortcutKeys
		{
			get => base.ShortcutKeys;
			set => base.ShortcutKeys = value;
		}

		/// <summary>
		/// Sekundäre wählbare Tastenkombination für die Aktion
		/// </summary>
		[Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
		[DefaultValue(Keys.None)]
		public sealed override Keys SecondaryShortcutKeys
		{
			get => base.SecondaryShortcutKeys;
			set => base.SecondaryShortcutKeys = value;
		}

		/// <summary>
		/// Disabled on the last row, since there is no following item to swap with.
		/// </summary>
		protected internal sealed override bool IsTargetReady => base.IsTargetReady
			&& BindingSourceChecked.Position < BindingSourceChecked.List.Count - 1;

		protected override void OnExecute(ExecuteEventArgs e)
		{
			base.OnExecute(e);

			var current = BindingSourceChecked.Current;
			// The next item by position; with an ascending sort it holds the next larger or equal
			// sort value.
			var next = BindingSourceChecked.List[BindingSourceChecked.Position + 1];

			// After the swap the list may re-sort; advancing Position keeps the moved item
			// selected when the two items swap places.
			SwapListItems(current, next);
			BindingSourceChecked.Position++;
		}
	}
}
