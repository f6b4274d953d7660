/*
 * Context-aware controller that exposes its tenant information.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IRowManager : IContextAwareController
    {
        ITenantInfo TenantInfo { get; }
    }
}
