/*
 * Tenant information: a neutral flag, the tenant, and a read-only data context.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface ITenantInfo
    {
        bool IsNeutral { get; }
        ReadOnlyDataContext ReadOnlyContext { get; }
        ITenant Tenant { get; }
    }
}
