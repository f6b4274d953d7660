/*
 * Creates clients per session token and reports its endpoint count and maximum pool size.
 */
namespace Jaltalia.ServiceModel.Internal
{
    internal interface IWcfClientFactory<TServerInterface>
        where TServerInterface : class
    {
        IWcfClient<TServerInterface> CreateClient(WcfSessionToken sessionToken);

        int EndpointCount { get; }

        int MaximumPoolSize { get; }
    }
}
