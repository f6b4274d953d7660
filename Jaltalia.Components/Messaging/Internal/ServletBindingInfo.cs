/*
 * Holds the binding choices for one servlet (binding type, security mode, port, service path and
 * request binding options) as settable properties without checks.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Jaltalia.Configuration;
using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging.Internal
{
    internal sealed class ServletBindingInfo
    {
        internal BindingType BindingType { get; set; }
        internal SecurityMode SecurityMode { get; set; }
        internal int Port { get; set; }
        internal string ServicePath { get; set; }
        internal RequestBindingOptions Options { get; set; }
    }
}
