using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Diagnostics;

/// <summary>
/// A Message that echos back client message.
/// </summary>
[DataContract(Namespace = "http://jaltalia.com/Jaltalia/Messaging/Diagnostics")]
public sealed class EchoRequest : RequestBase<EchoRequest, string>
{
    /// <summary>
    /// Gets or sets the text to echo back.
    /// </summary>
    [DataMember(IsRequired = true)]
    public string Value { get; set; } = string.Empty;
}
