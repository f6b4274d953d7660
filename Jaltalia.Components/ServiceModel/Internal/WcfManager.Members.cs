namespace Jaltalia.ServiceModel.Internal;

internal sealed partial class WcfManager<TServerInterface>
{
    /// <summary>
    /// A manager is usable only after Initialize gave it a client factory.
    /// </summary>
    private void EnsureInitialized()
    {
        if (!IsInitialized)
            throw new InvalidOperationException(string.Format(ComponentErrors.WcfEndpointNotFound, "-", typeof(TServerInterface).Name));
    }
}
