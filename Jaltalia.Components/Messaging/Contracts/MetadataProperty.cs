using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Contracts
{
    /// <summary>
    /// Must also be changed in KDbQueueGroup;
    /// </summary>
    /// <remarks>the queuegroup logic uses the id and not an enum value.. ;)</remarks>
    [DataContract(Namespace = "http://jaltalia.com/Messaging")]
    public enum MetadataProperty
    {
        /// <summary>
        /// The queue group stores these numeric ids, so the values must not change.
        /// </summary>
        [EnumMember]
        ApplicationMode = 0,

        [EnumMember]
        IsCodedUiTestRunning = 1,

        [EnumMember]
        SessionToken = 2,
    }
}
