/*
 * Describes one WCF endpoint a client can call: its address, binding, identity-bearing
 * EndpointAddress, numeric id, and whether it points at this machine.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Messaging.Internal
{
    internal sealed class ServletEndpoint : IWcfEndpoint<Binding, EndpointAddress>
    {
        /// <summary>
        /// An endpoint for one remote address of a repository entry; the address is also its name.
        /// </summary>
        internal ServletEndpoint(string address, Binding binding, EndpointIdentity identity, int id)
        {
            // new Uri throws UriFormatException for a relative or malformed address.
            var uri = new Uri(address);
            Name = address;
            Id = id;
            Binding = binding;
            RemoteAddress = new EndpointAddress(uri, identity);
            // Counts as local for loopback hosts or a host equal to the machine name, ignoring
            // case; a fully qualified name of this machine does not match.
            IsLocalhost = uri.IsLoopback || string.Equals(uri.Host, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        public string Name { get; }
        public DateTime LastUnresponsiveCall { get; set; }
        public int Id { get; }
        public EndpointAddress RemoteAddress { get; }
        public bool IsLocalhost { get; }
        public Binding Binding { get; }

        public bool IsMatch(WcfSessionToken sessionToken)
        {
            // A session token without an endpoint id matches every endpoint; otherwise only the
            // endpoint with that id matches.
            return sessionToken.EndpointId != null ? sessionToken.EndpointId == Id : true;
        }
    }
}
