using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Messaging;

namespace Jaltalia.Security.Internal;

public abstract partial class WebPermissionStorageBase
{
    /// <summary>
    /// The provider captured for the session whose id the logical call context carries.
    /// </summary>
    private bool TryGetCapturedProvider([NotNullWhen(true), MaybeNullWhen(false)] out PermissionProviderBase provider)
    {
        provider = null;
        return CallContext.LogicalGetData(WebPermissionStorage.ProviderSessionKey) is string sessionId
            && capturedProviders.TryGetValue(sessionId, out provider);
    }
}
