using System.ComponentModel;
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Internal;

/// <summary>
/// Chooses the WCF transport; NamedPipe is hidden from editors.
/// </summary>
public enum BindingType
{
	[EnumMember] BasicHttp,
	[EnumMember] NetTcp,

	[EnumMember]
	[EditorBrowsable( EditorBrowsableState.Never )]
	NamedPipe,

	/// <summary>
	/// A plain web (HTTP) API; outbound calls carry the API key.
	/// </summary>
	[EnumMember] Web
}
