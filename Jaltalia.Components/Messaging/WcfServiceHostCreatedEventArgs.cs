using System;
using System.ServiceModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace Jaltalia.Messaging
{
    /// <summary>
    /// Base class for WCF event arguments.
    /// </summary>
    [DebuggerDisplay("{InterfaceType}")]
    [SuppressMessage("Style", "KR1013:Abstract classes should end with 'Base'.")]
    public abstract class WcfEventArgs : EventArgs
    {
        /// <summary>
        /// Service contract interface type
        /// </summary>
        public Type InterfaceType { get; }

        /// <summary>
        /// interfaceType is stored as given, without a null check.
        /// </summary>
        protected WcfEventArgs(Type interfaceType)
        { InterfaceType = interfaceType; }
    }
}

namespace Jaltalia.Messaging
{
    /// <summary>
    /// Describes an WcfServiceHost creation.
    /// </summary>
    public sealed class WcfServiceHostCreatedEventArgs : WcfEventArgs
    {
        /// <summary>
        /// Hosted service instance 
        /// </summary>
        public ServiceHost Host { get; }

        /// <summary>
        /// Initializes new instance of WcfServiceHostCreatedEventArgs.
        /// </summary>
        /// <param name="host">Hosted service instance</param>
        /// <param name="interfaceType">Service contract interface type</param>
        public WcfServiceHostCreatedEventArgs(ServiceHost host, Type interfaceType) : base(interfaceType)
        { Host = host; }
    }
}
