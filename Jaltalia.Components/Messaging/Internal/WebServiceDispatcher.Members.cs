using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging.Internal;

internal sealed partial class WebServiceDispatcher
{
    /// <summary>
    /// A session-aware request names its session itself and must do so; every other request gets the
    /// provider's token.
    /// </summary>
    private WcfSessionToken GetSessionToken(RequestExecutionInfo executionInfo)
    {
        if (executionInfo.Request is ISessionAwareRequest sessionAwareRequest)
            return sessionAwareRequest.SessionToken ?? throw new InvalidOperationException(ComponentErrors.SessionAwareRequestMustHaveSessionToken);

        return provider.GetSessionToken(executionInfo.Request);
    }
}
