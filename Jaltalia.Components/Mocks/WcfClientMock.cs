using Jaltalia.Diagnostics;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using System;
using System.ComponentModel;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// Provides a mocking implementation for the <see cref="IWcfClient{TServerInterface}"/>.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class WcfClientMock<TServerInterface, TServerMock> : IWcfClient<TServerInterface>
        where TServerInterface : class
        where TServerMock : TServerInterface, new()
    {
        /// <summary>
        /// Gets the <typeparamref name="TServerInterface"/>.
        /// </summary>
        public TServerInterface ServerInterface { get; } = new TServerMock();

        /// <summary>
        /// Initializes a new instance of the <see cref="WcfClientMock{TServerInterface, TServerMock}"/> class.
        /// </summary>
        public WcfClientMock(int endpointId)
        {
            // A new client counts as just accessed, so idle time is measured from its creation.
            LastRemoteAccess = EnvironmentHelper.Now;
            EndpointId = endpointId;
        }

        /// <summary>
        /// Always returns <see langword="false"/>.
        /// </summary>
        public bool HandleException(Exception exception, DateTime requestStarted, WcfSessionToken sessionToken)
        {
            // Returning false means the client never handles an exception itself.
            return false;
        }

        /// <summary>
        /// Gets the endpoint ID of this client.
        /// </summary>
        public int EndpointId { get; }

        /// <summary>
        /// Gets the endpoint IP of this client.
        /// </summary>
        public string EndpointIp => "127.0.0.1";

        /// <summary>
        /// Gets the endpoint address of this client.
        /// </summary>
        public string EndpointAddress => "m.o.c.k";

        /// <summary>
        /// Gets or sets the last remote access.
        /// </summary>
        public DateTime LastRemoteAccess { get; set; }

        #region IDisposable Members

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
