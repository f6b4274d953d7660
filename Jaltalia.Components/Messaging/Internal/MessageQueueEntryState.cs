/*
 * Processing states of a message queue entry, serialized under the messaging contract namespace;
 * ManualClearing, Ignore and Pending are negative, and Succeeded is fixed at zero.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Internal;

[DataContract( Namespace = MessagingContract.Namespace )]
public enum MessageQueueEntryState
{
	[EnumMember] ManualClearing = -3,
	[EnumMember] Ignore = -2,
	[EnumMember] Pending = -1,
	/// <summary>
	/// Because this value is zero, an uninitialized variable of this enum reads as Succeeded rather
	/// than Pending.
	/// </summary>
	[EnumMember] Succeeded = 0,
	[EnumMember] InProgress = 1,
	[EnumMember] Failed = 2,
	[EnumMember] Repeating = 3,
	[EnumMember] ReplicatedToTargetDatabase = 4
}
