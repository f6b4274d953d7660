/*
 * Tenant field metadata: converts tenant info to its database value. The typed form also reads
 * tenant info from data and sets the tenant field, returning a bool.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface ITenantFieldInfo : IFieldInfo
    {
        object GetTenantDbValue(ITenantInfo tenantInfo);
    }

    internal interface ITenantFieldInfo<TData> : ITenantFieldInfo where TData : class, new()
    {
        ITenantInfo GetTenantInfo(TData data);
        bool SetTenantField(TData data, ITenantInfo tenantInfo);
    }
}
