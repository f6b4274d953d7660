using Jaltalia.Messaging;

namespace Jaltalia.Security.Internal;

internal sealed partial class ServiceUserInformation
{
    /// <summary>
    /// While a service request runs, the user is the caller named in the request metadata; otherwise
    /// the service's own account.
    /// </summary>
    private static string GetValue(string value)
        => ServiceMonitor.LastExecutionInfo?.Metadata?.UserIdentifier is { Length: > 0 } caller ? caller : value;
}
