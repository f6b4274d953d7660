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
	NamedPipe
}
