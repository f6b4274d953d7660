using System.Runtime.Serialization;
using Jaltalia.Messaging;

namespace Jaltalia.Gui;

/// <summary>
/// Asks for the URL under which an entity can be shared (opened by others); the reply is the URL.
/// </summary>
[DataContract(Namespace = "http://services.example/Messaging/Gui")]
public sealed class GetUrlRequest : RequestBase<GetUrlRequest, string>
{
	/// <summary>The entity to share.</summary>
	[DataMember]
	public object? Entity { get; set; }
}
