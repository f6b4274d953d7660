/*
 * Serializable kinds of service repository entry; each member has an explicit number, so stored
 * values do not shift if members are reordered.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Internal;

[DataContract( Namespace = MessagingContract.Namespace )]
public enum ServiceRepositoryEntryType
{
	[EnumMember] MessageQueue = 0,
	[EnumMember] WebService = 1,
	[EnumMember] Local = 2,
	[EnumMember] CamundaExternalTask = 3,
	[EnumMember] CamundaApi = 4,
	[EnumMember] KafkaConsumer = 5
}
