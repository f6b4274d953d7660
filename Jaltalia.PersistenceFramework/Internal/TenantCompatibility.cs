/*
 * Tenant compatibility values, ranging from an inaccessible entity through same tenant to neutral
 * context or entity cases.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal enum TenantCompatibility
    {
        UnaccessibleEntity,
        IncompatibleTenant,
        IsAccessible,
        SameTenant,
        NeutralContext,
        NeutralEntity
    }
}
