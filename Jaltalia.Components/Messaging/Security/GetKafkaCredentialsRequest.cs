/*
 * Member-less credentials request typed to its reply, marked IgnoreDebugLocal,
 * NeutralTenantRequest and NeutralApplicationModeRequest.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Security
{
    [DataContract(Namespace = "http://services.example/Messaging/Security")]
    [IgnoreDebugLocal]
    [NeutralTenantRequest]
    [NeutralApplicationModeRequest]
    public sealed class GetKafkaCredentialsRequest : RequestBase<GetKafkaCredentialsRequest, GetKafkaCredentialsReply>
    {

    }
}
