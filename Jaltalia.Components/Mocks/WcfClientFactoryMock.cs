/*
 * Supplies WCF clients that hold a newly constructed TServerMock instead of opening a connection.
 * Each CreateClient call returns a fresh WcfClientMock.
 */
using Jaltalia.Configuration;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Mocks
{
    sealed class WcfClientFactoryMock<TServerInterface, TServerMock> : IWcfClientFactory<TServerInterface>
        where TServerInterface : class
        where TServerMock : TServerInterface, new()
    {
        public IWcfClient<TServerInterface> CreateClient(WcfSessionToken sessionToken)
        {
            // A token without an endpoint ID yields endpoint 0 through GetValueOrDefault.
            return new WcfClientMock<TServerInterface, TServerMock>(sessionToken.EndpointId!.GetValueOrDefault());
        }

        public int EndpointCount => 2;

        public int MaximumPoolSize { get; set; } = JaltaliaClientConfigurationSection.Settings.MaximumConnectionPoolSize;
    }
}
