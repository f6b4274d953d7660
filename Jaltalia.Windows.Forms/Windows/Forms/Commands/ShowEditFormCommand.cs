/*
 * Opens an editing form for the BusinessEntityType held by ShowFormCommandBase, which also
 * supplies the View permission check and the readiness rule. The form gets the layout, the
 * read-only flag and the designer-defined parameters. The constructor sets constant shortcuts, and
 * InitializeDomainSpecificPropertiesCore later replaces them with the ShowEditForm keys from
 * ShortcutKeysManager.
 */
using DevExpress.XtraReports.Parameters;

using Jaltalia.Windows.Forms.Commands.Shortcuts;
using Jaltalia.Windows.Forms.EntitySupport;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Stellt ein Command zum Anzeigen der Bearbeitung an.
/// </summary>
[ToolboxItem(false)]
public sealed class ShowEditFormCommand : ShowFormCommandBase
{
	internal const Keys DefaultShortcut = Keys.None;
	internal const Keys SecondaryDefaultShortcut = Keys.None;

	/// <summary>
	/// Created on first access of Parameters, so a command without parameters never allocates a
	/// collection.
	/// </summary>
	private ParameterCollection parameters;

	public ShowEditFormCommand()
	{
		this.Text = CommandResources.ShowEditForm;
		this.Tooltip = CommandResources.ShowEditFormTooltip;
		this.DefaultImage = FormImages.ImageDocumentEdit;
		this.DefaultLargeImage = FormImages.ImageDocumentEdit32;

		// These constants match the DefaultValue attributes below, so the designer treats them as
		// unchanged values.
		this.ShortcutKeys = DefaultShortcut;
		this.SecondaryShortcutKeys = SecondaryDefaultShortcut;
	}

	protected override sealed void InitializeDomainSpecificPropertiesCore()
	{
		base.InitializeDomainSpecificPropertiesCore();

		// Overrides the constructor's constant defaults with the configured primary and secondary
		// ShowEditForm keys.
		this.ShortcutKeys = ShortcutKeysManager.Primary.ShowEditForm;
		this.SecondaryShortcutKeys = ShortcutKeysManager.Secondary.ShowEditForm;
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
	/// bestimmt, ob das Zielfenster readonly sein soll
	/// </summary>
	[DefaultValue(false)]
	[Description("bestimmt, ob das Zielfenster readonly sein soll")]
	[Localizable(false)]
	[Category("Behavior")]
	public bool IsAlwaysReadOnly { get; set; }

	/// <summary>
	/// Modal-Status für die Bearbeitung
	/// </summary>
	[DefaultValue(ModalState.Auto)]
	[Description("Modal-Status für die Bearbeitung")]
	[Category("Behavior")]
	[Browsable(true)]
	public ModalState ModalState { get; set; }

	/// <summary>
	/// bestimmt die Parameter, die der Anzeige übergeben werden sollen
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Description("bestimmt die Parameter, die der Anzeige übergeben werden sollen")]
	[Localizable(false)]
	[Category("Behavior")]
	public ParameterCollection Parameters => LazyInitializer.EnsureInitialized(ref this.parameters)!;

	protected override void OnExecute(ExecuteEventArgs e)
	{
		base.OnExecute(e);

		// Modal is true only for an explicit Modal, or for Auto when an owner form exists and is
		// itself modal. For example, Auto inside a modal dialog gives modal = true, while Auto
		// with no owner stays non-modal.
		bool modal = this.ModalState == ModalState.Modal;

		var owner = this.CommandProvider?.OwnerForm;
		if (this.ModalState == ModalState.Auto && owner != null)
		{
			modal = owner.Modal;
		}

		// Parameters is flattened to a dictionary, and reading it here creates an empty collection
		// if none was set.
		FormManager.Edit(this.BusinessEntityType, this.Layout, modal, this.IsAlwaysReadOnly, this.Parameters.ToDictionary());
	}
}
