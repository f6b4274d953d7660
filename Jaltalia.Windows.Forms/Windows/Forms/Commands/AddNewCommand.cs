namespace Jaltalia.Windows.Forms.Commands
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using Jaltalia.ComponentModel;
	using Jaltalia.Windows.Forms.Commands.Shortcuts;
	using Jaltalia.Internal;
	using Security;

	/// <summary>
	/// Command for adding a new item to the <see cref="IBindingList"/> within <see cref="BindingSourceCommandBase.BindingSource" />.
	/// </summary>
	[ToolboxItem(false)]
	public sealed class AddNewCommand : BindingSourceCommandBase
	{
		/// <summary>
		/// Die Standardtaste oder Tastenkombination zum Ausführen des Commands.
		/// </summary>
		internal new const Keys DefaultShortcut = Keys.None;

		/// <summary>
		/// Die zweite Standardtaste oder Tastenkombination zum Ausführen des Commands.
		/// </summary>
		internal new const Keys SecondaryDefaultShortcut = Keys.None;

		/// <summary>
		/// Shortcuts start as None; InitializeDomainSpecificPropertiesCore later applies the
		/// configured keys.
		/// </summary>
		public AddNewCommand()
		{
			Text = CommandResources.BindingSourceAddNew;
			Tooltip = CommandResources.BindingSourceAddNewTooltip;
			DefaultImage = FormImages.ImageAddNew;
			DefaultLargeImage = FormImages.ImageAddNew32;
			ShortcutKeys = Keys.None;
			SecondaryShortcutKeys = Keys.None;
		}

		protected sealed override void InitializeDomainSpecificPropertiesCore()
		{
			base.InitializeDomainSpecificPropertiesCore();
			ShortcutKeys = ShortcutKeysManager.Primary.AddNew;
			SecondaryShortcutKeys = ShortcutKeysManager.Secondary.AddNew;
		}

		/// <summary>
		/// Primäre Tastenkombination für die Aktion
		/// </summary>
		[Description("Tastenkürzel zum Ausführen des Commands")]
		[DefaultValue(Keys.None)]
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
		/// Gibt an, ob das Einfügen neuer Datensätze auch dann noch erlaubt wird, wenn die aktuelle Liste der Datensätze 
		/// bereits als fehlerhaft markierte Datensätze enthält.
		/// </summary>
		/// <value>
		/// <see langword="true" /> wenn die Aktion auch noch ausgeführt werden darf, wenn die aktuelle Liste als fehlerhaft
		/// markierte Datensätze enthält; <see langword="false" /> andernfalls. Der Standardwert ist <see langword="false" />.
		/// </value>
		[DefaultValue(false)]
		[Description("Soll es erlaubt sein, neue Datensätze einzufügen wenn Datensätze der Liste fehlerhaft sind")]
		public bool AllowAddNewOnListErrors { get; set; }

		/// <summary>
		/// Adding is blocked for lists bound to a type rather than an instance, for lists read-only
		/// in the GUI, and, unless allowed, for lists that already contain errors.
		/// </summary>
		protected internal sealed override bool IsTargetReady => base.IsTargetReady && BindingSourceChecked.AllowNew
			&& !(BindingSourceExtensions.IsBoundToType(BindingSource) && BindingSource.DataSource is IBindingList)
			&& !IsListReadOnlyInGui && (AllowAddNewOnListErrors || !HasListErrors);

		protected override void OnExecute(ExecuteEventArgs e)
		{
			base.OnExecute(e);
			// Pending edits on the current row are committed before the new row is created.
			BindingSourceChecked.EndEdit();
			var item = BindingSourceChecked.AddNew();

			// Hands the new item to the caller for editing when it implements IGuiEditable,
			// otherwise null.
			e.GuiEditable = item as IGuiEditable;
			BindingSourceChecked.Locate(item);
		}

		/// <summary>
		/// Adding a record needs the right to create it.
		/// </summary>
		internal override EntityPermission RequiredPermission => EntityPermission.Create;
	}
}
