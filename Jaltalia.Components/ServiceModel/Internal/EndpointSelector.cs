using System;
using System.Collections.Generic;
using System.Linq;

using Jaltalia.Probability;

namespace Jaltalia.ServiceModel.Internal
{
    /// <summary>Endpoint selection part of WCF dispatching.</summary>
    public sealed class EndpointSelector
    {
        private readonly IList<IWcfEndpoint> endpoints;

        /// <summary>Instantiates a new EndpointSelector.</summary>
        /// <param name="endpoints">The loaded endpoints.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="endpoints"/> is null.
        /// </exception>
        public EndpointSelector(IEnumerable<IWcfEndpoint> endpoints)
        {
            if (endpoints == null)
            {
                throw new ArgumentNullException(nameof(endpoints));
            }

            this.endpoints = endpoints as IList<IWcfEndpoint> ?? endpoints.ToList();
        }

        /// <summary>Designates a endpoint to be used w.r.t. the given nullable endpoint identifier if any.</summary>
        /// <returns>A <see cref="IWcfEndpoint"/> selected endpoint.</returns>
        /// <param name="sessionToken">
        /// The endpoint identifier, if any,
        /// otherwise null to establish a round-robin pattern.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="sessionToken"/> is null.
        /// </exception>
        public IWcfEndpoint Get(WcfSessionToken sessionToken)
        {
            if (sessionToken == null)
            {
                throw new ArgumentNullException(nameof(sessionToken));
            }

            var availableEndpoints = endpoints
                .Where(endpoint => endpoint.IsMatch(sessionToken))
                .Where(endpoint => endpoint.LastUnresponsiveCall == default(DateTime))
                .ToList();

            if (availableEndpoints.Count > 0)
            {
                var localhost = availableEndpoints.FirstOrDefault(endpoint => endpoint.IsLocalhost);
                if (localhost != null)
                {
                    return localhost;
                }

                var index = PseudoRandom.Next(availableEndpoints.Count);
                return availableEndpoints[index];
            }

            var leastRecentlyUnresponsiveEndpoints = endpoints
                .Where(endpoint => endpoint.IsMatch(sessionToken))
                .OrderBy(endpoint => endpoint.LastUnresponsiveCall)
                .ToList();

            if (leastRecentlyUnresponsiveEndpoints.Count > 0)
            {
                return leastRecentlyUnresponsiveEndpoints[0];
            }

            return endpoints.OrderBy(endpoint => endpoint.LastUnresponsiveCall).First();
        }

        /// <summary>Gets the number of loaded endpoints.</summary>
        public int Count
        {
            get { return this.endpoints.Count; }
        }
    }
}
