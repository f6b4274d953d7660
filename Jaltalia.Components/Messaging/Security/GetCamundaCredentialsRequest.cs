/*
 * Request for credentials, typed to its reply, marked IgnoreDebugLocal, and adding no members of
 * its own.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Messaging.Security
{
    [DataContract(Namespace = "http://services.example/Messaging/Security")]
    [IgnoreDebugLocal]
    public sealed class GetCamundaCredentialsRequest : RequestBase<GetCamundaCredentialsRequest, GetCamundaCredentialsReply>
    {

    }
}
