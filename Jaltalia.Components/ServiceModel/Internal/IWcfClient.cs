/*
 * Disposable client that wraps a service proxy and its endpoint details. HandleException receives
 * the failure, the request's start time and the session token. LastRemoteAccess is settable by
 * callers.
 */
namespace Jaltalia.ServiceModel.Internal
{
    using System;

    internal interface IWcfClient<TServerInterface> : IDisposable
        where TServerInterface : class
    {
        TServerInterface ServerInterface { get; }

        bool HandleException(Exception exception, DateTime requestStarted, WcfSessionToken sessionToken);

        int EndpointId { get; }

        string EndpointIp { get; }

        string EndpointAddress { get; }

        DateTime LastRemoteAccess { get; set; }
    }
}
