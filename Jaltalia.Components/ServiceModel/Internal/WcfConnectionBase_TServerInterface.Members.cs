namespace Jaltalia.ServiceModel.Internal;

public abstract partial class WcfConnectionBase<TServerInterface>
{
    /// <summary>
    /// Fails before any attempt when the manager has no endpoint to call.
    /// </summary>
    private protected void EnsureAtLeastOneEndpoint()
    {
        if (Manager.EndpointCount == 0)
            throw new InvalidOperationException(string.Format(ComponentErrors.WcfEndpointNotFound, "-", typeof(TServerInterface).Name));
    }
}
