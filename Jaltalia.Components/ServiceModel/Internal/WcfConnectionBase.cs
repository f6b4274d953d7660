using System.ServiceModel;
using System.Threading;

namespace Jaltalia.ServiceModel.Internal
{
    /// <summary>Implements basic service communication.</summary>
    public abstract class WcfConnectionBase
    {
        /// <summary>Gets the network latency simulation option to test DNs asynchronous completion.</summary>
        internal static NetworkLatencyMode NetworkLatency { get; set; }

        /// <summary>Simulates client-server time communication overhead defined with <see cref="NetworkLatency"/>.</summary>
        protected static void SimulateNetworkLatency()
        {
            // Added network delay is to simulate distributed services and test asynchronous functionality.
            if (NetworkLatency != NetworkLatencyMode.None)
            {
                // The enum value is the sleep time in milliseconds, and it blocks the calling
                // thread.
                Thread.Sleep((int)NetworkLatency);
            }
        }
    }
}
