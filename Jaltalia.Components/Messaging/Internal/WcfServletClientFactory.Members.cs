using System.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Messaging.Internal;

internal partial class WcfServletClientFactory<TServerInterface>
{
    private static IWebServiceRepositoryEntry? initializedEntry;

    /// <summary>
    /// Points the default WCF manager of the contract at the entry's addresses; an entry with the same
    /// addresses and binding as the current one keeps the existing factory and its channel pool.
    /// </summary>
    internal static void Initialize(IWebServiceRepositoryEntry entry)
    {
        if (entry == null)
            throw new ArgumentNullException(nameof(entry));

        lock (initializeSyncRoot)
        {
            var manager = WcfManager<TServerInterface>.DefaultInstance;
            if (manager.IsInitialized && initializedEntry != null && IsSameEndpoint(initializedEntry, entry))
                return;

            manager.Initialize(new WcfServletClientFactory<TServerInterface>(CreateEndpoints(entry)));
            initializedEntry = entry;
        }
    }

    private static bool IsSameEndpoint(IWebServiceRepositoryEntry left, IWebServiceRepositoryEntry right)
        => ReferenceEquals(left, right)
           || (left.BindingType == right.BindingType && left.SecurityMode == right.SecurityMode && left.Timeout == right.Timeout
               && left.RemoteAddresses.SequenceEqual(right.RemoteAddresses));

    /// <summary>
    /// Expects the service certificate of the host's domain ("*.example.com" for "srv.example.com"),
    /// so one wildcard certificate serves every host of a domain.
    /// </summary>
    private static EndpointIdentity CreateWildcardIdentity(string address)
    {
        var host = new Uri(address).Host;
        var index = host.IndexOf('.');
        return EndpointIdentity.CreateDnsIdentity(index > 0 && !System.Net.IPAddress.TryParse(host, out _) ? "*" + host.Substring(index) : host);
    }
}
