using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using SecurityMode = System.ServiceModel.SecurityMode;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Messaging.Internal;

namespace Jaltalia.ServiceModel.Internal;

// Address CA1063 and CA2213: WCF manager will be disposed by WCF manager factory
#pragma warning disable CA1063, CA2213
internal abstract class WcfClientFactoryBase<TServerInterface> : IWcfClientFactory<TServerInterface>
    where TServerInterface : class
{
    private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(WcfClientFactoryBase<TServerInterface>).GetTypeName(addNamespace: false, addGenericParameters: true));

    private readonly CacheDictionary<IWcfEndpoint<Binding, EndpointAddress>, ChannelFactory<TServerInterface>> wcfFactories = [];
    private readonly EndpointSelector endpointSelector;

    public abstract int MaximumPoolSize { get; }

    protected WcfClientFactoryBase(IEnumerable<IWcfEndpoint<Binding, EndpointAddress>> endpoints)
    {
        endpointSelector = new EndpointSelector(
            endpoints: endpoints
            );
    }

    public IWcfClient<TServerInterface> CreateClient(WcfSessionToken sessionToken)
    {
        if (sessionToken is null)
        {
            throw new ArgumentNullException(nameof(sessionToken));
        }

        // Tries each endpoint at most once per call; the selector is asked again after every
        // failure, so it decides which endpoint comes next.
        for (var i = 0; i < EndpointCount; i++)
        {
            var endpoint = (IWcfEndpoint<Binding, EndpointAddress>)endpointSelector.Get(sessionToken);

            try
            {
                return CreateClientCore(endpoint);
            }
            catch (Exception exception)
            {
                logger.WarnFormat(exception, ComponentErrors.ConnectionCouldNotBeEstablished, endpoint.Name);
                // Marks the endpoint as unresponsive now so the selector can steer the following
                // attempts away from it.
                endpoint.LastUnresponsiveCall = EnvironmentHelper.Now;

                // Exception will be rethrown on last item
                if (i >= EndpointCount - 1)
                {
                    throw;
                }

                // If the session is stateful (or one specific endpoint is requested), selecting the next available endpoint does not make sense
                if (sessionToken.EndpointId.HasValue)
                {
                    throw;
                }

                // Repeat: select another endpoint
            }
        }

        // The function should never appear here. Work-around for the compiler, which cannot determine that the client
        // is correctly returned or the function exits with an exception.
        throw new EndpointNotFoundException(string.Empty);
    }

    /// <summary>
    /// Channel factories are cached per endpoint and shared by every client created for that
    /// endpoint, so only the lightweight client is new per call. A cached factory that can no longer
    /// create a client (under Mono an aborted channel disposes the factory it shares) is created anew once.
    /// </summary>
    protected virtual IWcfClient<TServerInterface> CreateClientCore(IWcfEndpoint<Binding, EndpointAddress> endpoint)
    {
        try
        {
            return new WcfClient<TServerInterface>(
                endpoint: endpoint,
                factory: wcfFactories.GetValue(endpoint, CreateFactory)
                );
        }
        catch (Exception exception) when (exception is ObjectDisposedException or CommunicationObjectFaultedException or CommunicationObjectAbortedException)
        {
            wcfFactories.TryRemove(endpoint);
            return new WcfClient<TServerInterface>(endpoint: endpoint, factory: wcfFactories.GetValue(endpoint, CreateFactory));
        }
    }

    /// <summary>
    /// A null remote address means the binding and address come from the configuration entry named
    /// by the endpoint.
    /// </summary>
    private static ChannelFactory<TServerInterface> CreateFactory(IWcfEndpoint<Binding, EndpointAddress> endpoint)
    {
        var factory = endpoint.RemoteAddress is null
            ? new ChannelFactory<TServerInterface>(endpoint.Name)
            : new ChannelFactory<TServerInterface>(endpoint.Binding, endpoint.RemoteAddress);

        if (endpoint.Binding is NetTcpBinding { Security.Mode: SecurityMode.TransportWithMessageCredential } ||
            endpoint.Binding is BasicHttpBinding { Security.Mode: BasicHttpSecurityMode.TransportWithMessageCredential })
        {
            // Message-level credentials need a client certificate; bindings with other security
            // modes leave the factory credentials unchanged.
            factory.Credentials.ClientCertificate.Certificate = CertificateSelector.SelectClientCertificate(mustBeIssuedByJaltalia: !EnvironmentHelper.IsUnitTestRunning);
        }

        // Revocation of the service certificate is never checked, so a revoked server certificate
        // still passes here.
        factory.Credentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;

        AdjustMaxItemsInObjectGraph(factory);

        HostingHelper.OnChannelFactoryCreated(factory, typeof(TServerInterface));

        return factory;
    }

    /// <summary>
    /// Only raises the limit; an operation already configured above the shared maximum keeps its
    /// own value.
    /// </summary>
    private static void AdjustMaxItemsInObjectGraph(ChannelFactory<TServerInterface> factory)
    {
        foreach (var operation in factory.Endpoint.Contract.Operations)
        {
            var behavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
            if (behavior is not null && behavior.MaxItemsInObjectGraph < MessagingWcfConfiguration.MaximumItemsInObjectGraph)
            {
                behavior.MaxItemsInObjectGraph = MessagingWcfConfiguration.MaximumItemsInObjectGraph;
            }
        }
    }

    public int EndpointCount => endpointSelector.Count;
}
