using System.Runtime.Serialization;

namespace Jaltalia.Messaging;

/// <summary>
/// Represents a type of system message
/// </summary>
[DataContract( Namespace = MessagingContract.Namespace )]
public enum ServiceReplyMessageType
{
	/// <summary>
	/// An application error
	/// </summary>
	[EnumMember] Error,

	/// <summary>
	/// An application warning
	/// </summary>
	[EnumMember] Warning
}
