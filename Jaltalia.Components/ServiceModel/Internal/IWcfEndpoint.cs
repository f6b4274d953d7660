/*
 * A WCF endpoint with id, name and a localhost flag. It tests whether a session token matches and
 * records its last unresponsive call time.
 */
using System;

namespace Jaltalia.ServiceModel.Internal
{
    public interface IWcfEndpoint
    {
        int Id { get; }
        string Name { get; }

        DateTime LastUnresponsiveCall { get; set; }

        bool IsMatch(WcfSessionToken sessionToken);

        bool IsLocalhost { get; }
    }
}
