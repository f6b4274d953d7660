/*
 * Reply carrying a user name and password as plain strings; both are required when the data
 * contract is deserialized.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Security
{
    [DataContract(Namespace = "http://services.example/Messaging/Security")]
    public sealed class GetKafkaCredentialsReply
    {
        [DataMember(IsRequired = true)]
        public string UserName { get; set; }

        [DataMember(IsRequired = true)]
        public string Password { get; set; }
    }
}
