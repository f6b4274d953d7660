namespace Jaltalia.Windows.Forms.Commands.Shortcuts;

/// <summary>
/// Default primary shortcuts per command; subclasses can override single keys. Keys.None means no
/// shortcut.
/// </summary>
public class PrimaryShortcutKeys
{
	/// <summary>
	/// Command.xml: DataContextCommit
	/// </summary>
	public virtual Keys DataContextCommit
	{
		get { return Keys.Control | Keys.S; }
	}

	/// <summary>
	/// Command.xml: AddNew
	/// </summary>
	public virtual Keys AddNew
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: MoveDown
	/// </summary>
	public virtual Keys MoveDown
	{
		get { return Keys.Control | Keys.Down; }
	}

	/// <summary>
	/// Command.xml: MoveUp
	/// </summary>
	public virtual Keys MoveUp
	{
		get { return Keys.Control | Keys.Up; }
	}

	/// <summary>
	/// Command.xml: RemoveCurrent
	/// </summary>
	public virtual Keys RemoveCurrent
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: TextBoxCopy
	/// </summary>
	public virtual Keys TextBoxCopy
	{
		get { return Keys.Control | Keys.C; }
	}

	/// <summary>
	/// Command.xml: TextBoxCut
	/// </summary>
	public virtual Keys TextBoxCut
	{
		get { return Keys.Control | Keys.X; }
	}

	/// <summary>
	/// Command.xml: TextBoxPaste
	/// </summary>
	public virtual Keys TextBoxPaste
	{
		get { return Keys.Control | Keys.V; }
	}

	/// <summary>
	/// Command.xml: TextBoxSelectAll
	/// </summary>
	public virtual Keys TextBoxSelectAll
	{
		get { return Keys.Control | Keys.A; }
	}

	/// <summary>
	/// Command.xml: TextBoxUndo
	/// </summary>
	public virtual Keys TextBoxUndo
	{
		get { return Keys.Control | Keys.Z; }
	}

	/// <summary>
	/// Command.xml: OpenFileDialog
	/// </summary>
	public virtual Keys OpenFileDialog
	{
		get { return Keys.Control | Keys.O; }
	}

	/// <summary>
	/// Command.xml: EntityNew
	/// </summary>
	public virtual Keys EntityNew
	{
		get { return Keys.Control | Keys.N; }
	}

	/// <summary>
	/// Command.xml: EntityPrint
	/// </summary>
	public virtual Keys EntityPrint
	{
		get { return Keys.Control | Keys.P; }
	}

	/// <summary>
	/// Command.xml: EntityRefresh
	/// </summary>
	public virtual Keys EntityRefresh
	{
		get { return Keys.F5; }
	}

	/// <summary>
	/// Command.xml: EntitySearch
	/// </summary>
	public virtual Keys EntitySearch
	{
		get { return Keys.Control | Keys.F; }
	}

	/// <summary>
	/// Command.xml: ShowNewForm
	/// </summary>
	public virtual Keys ShowNewForm
	{
		// Must stay in step with ShowNewFormCommand.DefaultShortcut, which the designer uses as
		// its default.
		get { return Keys.F9; }
	}

	/// <summary>
	/// Command.xml: ShowSearchForm
	/// </summary>
	public virtual Keys ShowSearchForm
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: EntityDelete
	/// </summary>
	public virtual Keys EntityDelete
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: DataContextRollback
	/// </summary>
	public virtual Keys DataContextRollback
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: NextTab
	/// </summary>
	public virtual Keys NextTab
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: PreviousTab
	/// </summary>
	public virtual Keys PreviousTab
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: PrintDialog
	/// </summary>
	public virtual Keys PrintDialog
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: SaveFileDialog
	/// </summary>
	public virtual Keys SaveFileDialog
	{
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: ShowEditForm
	/// </summary>
	public virtual Keys ShowEditForm
	{
		// Keys.None keeps this command without a shortcut, matching
		// ShowEditFormCommand.DefaultShortcut.
		get { return Keys.None; }
	}

	/// <summary>
	/// Command.xml: EntityEdit
	/// </summary>
	public virtual Keys EntityEdit
	{
		get { return Keys.Control | Keys.B; }
	}
}
