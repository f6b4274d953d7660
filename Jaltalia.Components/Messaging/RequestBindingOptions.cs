/*
 * Serializable flag set for request binding, with None and MetadataRequired.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Messaging;

[Flags]
[DataContract( Namespace = MessagingContract.Namespace )]
public enum RequestBindingOptions
{
	[EnumMember] None=0,
	[EnumMember] MetadataRequired = 1
}
