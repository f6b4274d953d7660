/*
 * Event data for HostingHelper.ChannelFactoryCreated, carrying the created ChannelFactory
 * alongside the contract interface type kept by WcfEventArgs.
 */
using System;
using System.ServiceModel;

namespace Jaltalia.Messaging
{
    public sealed class WcfChannelFactoryCreatedEventArgs : WcfEventArgs
    {
        [CLSCompliant(false)]
        public ChannelFactory Factory { get; }

        [CLSCompliant(false)]
        public WcfChannelFactoryCreatedEventArgs(ChannelFactory factory, Type interfaceType)
            : base(interfaceType)
        { Factory = factory; }
    }
}
