using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Jaltalia.Gui;
using Jaltalia.Messaging;
using Jaltalia.PersistenceFramework;
using Jaltalia.Reflection;
using Jaltalia.Security;
using Microsoft.Win32;
using Clipboard = System.Windows.Forms.Clipboard;
using DataObject = System.Windows.Forms.DataObject;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// <see cref="ICommand"/> zum Erzeugen eines Links für ein <see cref="IBusinessEntity"/>
/// </summary>
[ToolboxItem(false)]
public sealed class ShareEntityCommand : EntityCommandBase
{
	#region Constructors

	/// <summary>
	/// Konstruktor
	/// </summary>
	public ShareEntityCommand()
	{
		Text = CommandResources.ShareEntityText;
		Tooltip = CommandResources.ShareEntityTooltip;
		DefaultImage = FormImages.ImageShare;
	}

	#endregion

	/// <summary>
	/// Soll die URL über einen GetUrlRequest geholt werden?
	/// </summary>
	[Description("Soll die URL per GetUrlRequest geholt werden?")]
	[DefaultValue(true)]
	public bool UseGetUrlService { get; set; } = true;

	/// <summary>
	/// Soll nach dem Kopieren eine Meldung angezeigt werden?
	/// </summary>
	[Description("Soll nach dem Kopieren eine Meldung angezeigt?")]
	[DefaultValue(true)]
	public bool ShouldShowNotification { get; set; } = true;

	#region Public Events

	/// <summary>
	/// Ereignis das vor dem Anzeigen des Linkeditors ausgelöst wird.
	/// Der Anzuzeigende Link und der Displayname können geändert werden.
	/// </summary>
	[Description("Kann URL und Displaynamen modifizieren")]
	public event EventHandler<GetUrlEventArgs> GetUrl;

	#endregion

	#region Internal Fields

	/// <summary>
	/// Builds CF_HTML clipboard text. The header offsets count from the start of the whole string,
	/// header included.
	/// </summary>
	internal static string GetHtmlFragment(string url, string text)
	{
		var stringBuilder = new StringBuilder();
		var startIndex = Encoding.UTF8.GetByteCount(stringBuilder.Append(htmlPrefix).ToString());
		var endIndex = Encoding.UTF8.GetByteCount(stringBuilder.Append(fragmentFormat.FormatWith(url, text)).ToString());
		var length2 = Encoding.UTF8.GetByteCount(stringBuilder.Append(htmlSuffix).ToString());
		// Each {n:D8} placeholder is 6 characters and becomes 8 digits, so the header grows by 4 ×
		// 2 = 8, hence linkPrefixLength. All offsets are shifted by that length.
		var value = linkPrefix.FormatWith(linkPrefixLength, length2 + linkPrefixLength, startIndex + linkPrefixLength, endIndex + linkPrefixLength);
		stringBuilder.Insert(0, value);
		return stringBuilder.ToString();
	}

	#endregion

	/// <summary>
	/// The D8 formatting keeps every offset exactly 8 digits long, so the header length is fixed
	/// and the offsets stay correct.
	/// </summary>
	private const string linkPrefix = "Version:0.9\r\nStartHTML:{0:D8}\r\nEndHTML:{1:D8}\r\nStartFragment:{2:D8}\r\nEndFragment:{3:D8}\r\n";

	private const string htmlPrefix = "<html><body>\r\n<!--StartFragment-->\r\n";

	private const string fragmentFormat = "<a href=\"{0}\">{1}</a>\r\n";

	private const string htmlSuffix = "<!--EndFragment-->\r\n</body></html>";

	/// <summary>
	/// Length after formatting: template length plus 8 for the four widened placeholders.
	/// </summary>
	private static readonly int linkPrefixLength = linkPrefix.Length + 8;

	#region Protected Overrides

	/// <inheritdoc />
	protected override void OnExecute(ExecuteEventArgs e)
	{
		var businessEntity = BindingSource?.Current as IBusinessEntity;
		// This returns when there is no binding source or no current record.
		if (businessEntity is null)
			return;

		// Get current URL and DisplayName
		var getUrlEventArgs = new GetUrlEventArgs
		{
			Entity = businessEntity,
			Url = UseGetUrlService ? new GetUrlRequest { Entity = businessEntity }.ExecuteSync() : null,
			DisplayName = businessEntity?.DisplayName
		};

		// Handlers may replace the URL and the display name before the clipboard text is built.
		GetUrl?.Invoke(this, getUrlEventArgs);

		// generate a clipboard object with URL Format
		var url = GetHtmlFragment(getUrlEventArgs.Url, getUrlEventArgs.DisplayName);

		var data = new DataObject();
		// Both HTML and plain-text formats are offered, so rich targets get a named link and plain
		// targets get the bare URL.
		data.SetText(url, TextDataFormat.Html);
		data.SetText(getUrlEventArgs.Url, TextDataFormat.Text);

		// Set the Data
		Clipboard.SetDataObject(data, true);

		// Show Notification
		if (ShouldShowNotification && !ShouldSuppressNotification())
		{
			// The alert uses the form's "components" container when one is found, so the alert is
			// disposed with the form.
			var containerControl = CommandProvider?.ViewModel?.ContainerControl;
			var alertHelper = new AlertHelper(containerControl?.GetFieldValueOrDefault<object>("components") as IContainer);
			alertHelper.Show(containerControl, FormMessages.ShareLinkNotificationCaption, FormMessages.ShareLinkNotificationText.FormatWith(getUrlEventArgs.DisplayName));
		}
	}

	/// <summary>
	/// Prüft, ob die Meldung unterdrückt werden soll.
	/// </summary>
	private static bool ShouldSuppressNotification()
	{
		// Per-user registry setting; a missing key or value means notifications are shown.
		using var registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Jaltalia\Common");
		// Only a DWORD value of 0 suppresses the notice; other values or types do not.
		return registryKey?.GetValue("ShowShareNotification") as int? == 0;
	}

	#endregion
}
