/*
 * Switches the current tenant for the lifetime of a using scope and switches back on Dispose.
 */
using Jaltalia.PersistenceFramework.Internal;

using System.Runtime.CompilerServices;

namespace Jaltalia.PersistenceFramework
{
    public readonly struct TenantSwitch : System.IDisposable
    {
        private readonly ITenant tenant;

        public TenantSwitch(ITenant newTenant)
        {
            // Nothing is recorded when the system is disabled or the tenant is already current, so
            // Dispose does nothing; a default instance also does nothing.
            if (TenantManager.Enabled && !ReferenceEquals(TenantManager.Current, newTenant))
            {
                tenant = TenantManager.Current;
                TenantManager.Current = newTenant;
            }
            else
                tenant = null;
        }

        public TenantSwitch(long newTenantId) : this(TenantManager.GetTenant(newTenantId)) { }
        public TenantSwitch(string newTenantId) : this(TenantManager.GetTenant(newTenantId)) { }

        public void Dispose()
        {
            // Restores the previous tenant only if the system is still enabled at disposal.
            if (tenant != null && TenantManager.Enabled)
                TenantManager.Current = tenant;
        }
    }
}
