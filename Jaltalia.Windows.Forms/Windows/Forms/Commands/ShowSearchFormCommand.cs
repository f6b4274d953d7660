/*
 * Opens a search form for BusinessEntityType using criteria that Searching handlers may fill in or
 * cancel, then reports the result through Searched. It keeps the base View permission. Both
 * shortcuts start as none until InitializeDomainSpecificPropertiesCore takes the ShowSearchForm
 * keys from ShortcutKeysManager.
 */
using Jaltalia.Windows.Forms.Commands.Shortcuts;
using Jaltalia.Windows.Forms.EntitySupport;

namespace Jaltalia.Windows.Forms.Commands;

[ToolboxItem(false)]
public sealed class ShowSearchFormCommand : ShowFormCommandBase
{
	internal const Keys DefaultShortcut = Keys.None;

	internal const Keys SecondaryDefaultShortcut = Keys.None;

	public ShowSearchFormCommand()
	{
		this.Text = CommandResources.EntitySearch;
		this.Tooltip = CommandResources.EntitySearchTooltip;
		this.DefaultImage = FormImages.ImageFind;
		this.DefaultLargeImage = FormImages.ImageFind32;

		this.ShortcutKeys = DefaultShortcut;
		this.SecondaryShortcutKeys = SecondaryDefaultShortcut;
	}

	protected override sealed void InitializeDomainSpecificPropertiesCore()
	{
		base.InitializeDomainSpecificPropertiesCore();
		this.ShortcutKeys = ShortcutKeysManager.Primary.ShowSearchForm;
		this.SecondaryShortcutKeys = ShortcutKeysManager.Secondary.ShowSearchForm;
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

	protected override void OnExecute(ExecuteEventArgs e)
	{
		base.OnExecute(e);

		// The same dictionary instance goes into the event args and into FormManager.Search, so
		// entries added by Searching handlers become the search criteria.
		IDictionary<string, object> searchParameters = new Dictionary<string, object>();
		var searchEventArgs = new SearchEventArgs(searchParameters);
		this.OnSearching(searchEventArgs);
		// When a handler cancels, no form is opened and Searched is not raised.
		if (!searchEventArgs.Cancel)
		{
			object searchResult = FormManager.Search(this.BusinessEntityType, this.Layout, searchParameters);
			this.OnSearched(searchResult);
		}
	}

	public event EventHandler<SearchEventArgs> Searching;
	/// <summary>
	/// All handlers share one args object, so a later handler sees the entries and the Cancel value
	/// left by earlier ones.
	/// </summary>
	private void OnSearching(SearchEventArgs args)
	{
		this.Searching?.Invoke(this, args);
	}

	public event EventHandler<SearchedEventArgs> Searched;
	private void OnSearched(object searchResult)
	{
		// Raised after every search that was not cancelled, even when the search result is null.
		this.Searched?.Invoke(this, new SearchedEventArgs(searchResult));
	}
}
