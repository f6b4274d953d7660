/*
 * Designer-configurable Save As command built on DialogCommandBase with a SaveFileDialog. It only
 * sets its display text, images and shortcut defaults. The configured shortcuts from
 * ShortcutKeysManager replace those defaults in InitializeDomainSpecificPropertiesCore.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Hidden from the designer toolbox.
/// </summary>
[ToolboxItem(false)]
public sealed class SaveFileDialogCommand : DialogCommandBase<SaveFileDialog>
{
	#region Constructors

	/// <summary>
	/// Unlike the other commands, no Tooltip is assigned here.
	/// </summary>
	public SaveFileDialogCommand()
	{
		Text               = CommandResources.FileSaveAs;
		DefaultImage       = FormImages.ImageFileSaveAs;
		DefaultLargeImage  = FormImages.ImageFileSaveAs32;
		ShortcutKeys       = DefaultShortcut;
		SecondaryShortcutKeys = SecondaryDefaultShortcut;
	}

	#endregion

	#region Public Properties

	/// <inheritdoc />
	[Description("Tastenkürzel zum Ausführen des Commands")]
	[DefaultValue(DefaultShortcut)]
	[UpdatableProperty]
	public sealed override Keys ShortcutKeys
	{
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

	#endregion

	#region Internal Fields

	/// <summary>
	/// Save As has no shortcut unless one is configured.
	/// </summary>
	internal const Keys DefaultShortcut = Keys.None;

	internal const Keys SecondaryDefaultShortcut = Keys.None;

	#endregion

	#region Overrides

	protected sealed override void InitializeDomainSpecificPropertiesCore()
	{
		base.InitializeDomainSpecificPropertiesCore();

		// Runs after the base initialization and overwrites the Keys.None defaults with the
		// configured SaveFileDialog shortcuts.
		ShortcutKeys          = Shortcuts.ShortcutKeysManager.Primary.SaveFileDialog;
		SecondaryShortcutKeys = Shortcuts.ShortcutKeysManager.Secondary.SaveFileDialog;
	}

	#endregion
}
