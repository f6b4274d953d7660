using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms.Commands;

/// <summary>
/// Stellt die Ereignisargumente für das UrlRequest-Event dar.
/// </summary>
public sealed class GetUrlEventArgs : EventArgs
{
	/// <summary>
	/// Liefert die angeforderte BusinessEntity.
	/// </summary>
	public IBusinessEntity Entity { get; internal set; }

	/// <summary>
	/// Liefert oder legt die zum Entity gehörige Url fest.
	/// </summary>
	public string Url { get; set; }

	/// <summary>
	/// Liefert oder legt die Anzeigebaren Namen des zum Entity gehörigen Webcontents fest.
	/// </summary>
	public string DisplayName { get; set; }
}
