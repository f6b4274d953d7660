/*
 * Marks a request execution as internal, inbound or outbound, as a serializable data contract.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Internal;

[DataContract( Namespace = MessagingContract.Namespace )]
public enum RequestExecutionDirection
{
	[EnumMember] Internal,
	[EnumMember] Inbound,
	[EnumMember] Outbound
}
