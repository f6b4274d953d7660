/*
 * Serializable transport security choice; the DefaultValue attribute names None, which is also the
 * zero value.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Internal;

[DefaultValue(SecurityMode.None)]
[DataContract(Namespace =MessagingContract.Namespace)]
public enum SecurityMode
{
	[EnumMember] None,
   [EnumMember] Transport,
	[EnumMember] TransportWithMessageCredential
}
