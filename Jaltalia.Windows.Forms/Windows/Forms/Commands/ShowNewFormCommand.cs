/*
 * Creates a new entity of BusinessEntityType and opens it in an edit form that is never forced
 * read-only. It requires Create rather than View permission. Shortcuts start as F9 and none, then
 * InitializeDomainSpecificPropertiesCore takes the ShowNewForm keys from ShortcutKeysManager.
 */
using Jaltalia.PersistenceFramework;
using Jaltalia.Security;
using Jaltalia.Windows.Forms.Commands.Shortcuts;
using Jaltalia.Windows.Forms.EntitySupport;
namespace Jaltalia.Windows.Forms.Commands;

[ToolboxItem(false)]
public sealed class ShowNewFormCommand : ShowFormCommandBase
{
	internal const Keys DefaultShortcut = Keys.F9;
	internal const Keys SecondaryDefaultShortcut = Keys.None;

	public ShowNewFormCommand()
	{
		this.Text = CommandResources.EntityNew;
		this.Tooltip = CommandResources.EntityNewTooltip;
		this.DefaultImage = FormImages.ImageDocumentNew;
		this.DefaultLargeImage = FormImages.ImageDocumentNew32;

		this.ShortcutKeys = DefaultShortcut;
		this.SecondaryShortcutKeys = SecondaryDefaultShortcut;
	}

	protected override sealed void InitializeDomainSpecificPropertiesCore()
	{
		base.InitializeDomainSpecificPropertiesCore();

		this.ShortcutKeys = ShortcutKeysManager.Primary.ShowNewForm;
		this.SecondaryShortcutKeys = ShortcutKeysManager.Secondary.ShowNewForm;
	}

	[Description("Tastenkürzel zum Ausführen des Commands")]
	[DefaultValue(DefaultShortcut)]
	[UpdatableProperty]
	public override sealed Keys ShortcutKeys
	{
		get { return base.ShortcutKeys; }
		set { base.ShortcutKeys = value; }
	}

	[Description("Zusätzliches Tastenkürzel zum Ausführen des Commands")]
	[DefaultValue(SecondaryDefaultShortcut)]
	public override sealed Keys SecondaryShortcutKeys
	{
		get { return base.SecondaryShortcutKeys; }
		set { base.SecondaryShortcutKeys = value; }
	}

	/// <summary>
	/// Replaces the base View requirement, so HasPermission and PermissionName both use Create.
	/// </summary>
	protected override sealed EntityPermission RequiredPermission
	{
		get { return EntityPermission.Create; }
	}

	/// <summary>
	/// Modal-Status für die Bearbeitung
	/// </summary>
	[DefaultValue(ModalState.Auto)]
	[Description("Modal-Status für die Bearbeitung")]
	[Category("Misc")]
	[Browsable(true)]
	public ModalState ModalState { get; set; }

	protected override void OnExecute(ExecuteEventArgs e)
	{
		base.OnExecute(e);

		// Explicit Modal wins. Auto follows the owner form's Modal flag, and Auto without an owner
		// stays non-modal.
		bool modal = this.ModalState == ModalState.Modal;
		if (this.ModalState == ModalState.Auto)
		{
			var owner = this.CommandProvider?.OwnerForm;
			if (owner != null)
			{
				modal = owner.Modal;
			}
		}

		// Each execution uses its own DataContext for the new entity.
		var entity = new DataContext().New(this.BusinessEntityType) as IBusinessEntity;
		// The new entity is exposed to Executed handlers through GuiEditable, and the value
		// returned by FormManager.Edit is passed back through e.Parameter.
		e.GuiEditable = entity;
		e.Parameter = FormManager.Edit(entity, this.Layout, modal, false);
	}
}
