using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal.Contracts;

namespace Jaltalia.Workflow.Messaging
{
    /// <summary>
    /// Requests alle Einträge zurück von denen sich der aufrufende Worker als Subscriber registrieren kann.
    /// </summary>
    [DataContract(Namespace = Jaltalia.Messaging.Workflow.MessagingContract.Namespace)]
    [SuppressMessage("Style", "KR1025:Request and Reply must match with DataContractAttribute")]
    public sealed class GetCamundaTopicsRequest : RequestBase<GetCamundaTopicsRequest, IList<ICamundaRepositoryEntry>>
    {
    }
}
