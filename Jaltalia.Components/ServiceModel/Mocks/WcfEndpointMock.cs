/*
 * Test endpoint with no address or binding and IsLocalhost always false. Code choosing between
 * mocks can therefore tell them apart only by Id, Name and the settable LastUnresponsiveCall.
 */
using System;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.ServiceModel.Mocks
{
    /// <summary>Mock of service endpoint.</summary>
    public sealed class WcfEndpointMock : IWcfEndpoint<System.ServiceModel.Channels.Binding, System.ServiceModel.EndpointAddress>, IWcfEndpoint
    {
        public WcfEndpointMock(string name, int id)
        {
            this.Name = name;
            this.Id = id;
        }

        /// <inheritdoc/>
        public int Id { get; }

        /// <inheritdoc/>
        public string Name { get; }

        /// <inheritdoc/>
        public DateTime LastUnresponsiveCall { get; set; }

        /// <inheritdoc/>
        public System.ServiceModel.EndpointAddress RemoteAddress => default(System.ServiceModel.EndpointAddress);

        /// <inheritdoc/>
        public bool IsLocalhost => false;

        /// <inheritdoc/>
        public System.ServiceModel.Channels.Binding Binding => default(System.ServiceModel.Channels.Binding);

        /// <inheritdoc/>
        public bool IsMatch(WcfSessionToken sessionToken)
        {
            if (sessionToken == null)
            {
                throw new ArgumentNullException(nameof(sessionToken));
            }

            // A token without an endpoint id matches every mock. A token with id 3 matches only
            // the mock created with id 3.
            return sessionToken.EndpointId == null || sessionToken.EndpointId == Id;
        }
    }
}
