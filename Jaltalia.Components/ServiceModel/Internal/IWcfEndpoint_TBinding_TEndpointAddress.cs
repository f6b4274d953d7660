/*
 * Typed endpoint that adds the binding and remote address, with both types chosen by the
 * implementer.
 */
namespace Jaltalia.ServiceModel.Internal
{
    public interface IWcfEndpoint<TBinding, TEndpointAddress> : IWcfEndpoint
    {
        TBinding Binding { get; }
        TEndpointAddress RemoteAddress { get; }
    }
}
