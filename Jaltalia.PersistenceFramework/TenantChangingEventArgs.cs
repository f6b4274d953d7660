/*
 * Event data for a tenant switch, which a handler can cancel through CancelEventArgs.Cancel.
 */
namespace Jaltalia.PersistenceFramework
{
    public sealed class TenantChangingEventArgs : System.ComponentModel.CancelEventArgs
    {
        internal TenantChangingEventArgs(ITenant newTenant)
        {
            // Read when the args are built, before the switch takes effect, so it holds the
            // outgoing tenant.
            OldTenant = TenantManager.Current;
            NewTenant = newTenant;
        }

        public ITenant OldTenant { get; }
        public ITenant NewTenant { get; }
    }
}
