/*
 * Carries the address and WCF binding for creating an endpoint; both are plain settable properties
 * without checks.
 */
using System;
using System.ServiceModel.Channels;

namespace Jaltalia.Messaging.Internal
{
    internal sealed class EndpointCreationParameters
    {
        internal Uri Address { get; set; }
        internal Binding Binding { get; set; }
    }
}
