/*
 * Wires the tenant system to an entity type: Initialize resets any earlier entity-based setup and
 * installs a helper that finds tenants by reading every TEntity row through the neutral data
 * context. The rows are loaded on the first tenant lookup and kept until the helper is reset.
 * Current, Neutral and SetTenant pass straight through to TenantManager. The helper raises this
 * class's static TenantChanging and TenantChanged events when TenantManager switches tenants, and
 * a TenantChanging handler can veto the switch.
 */
using Jaltalia.PersistenceFramework.Internal;

using System;
using System.Linq;
using System.Threading;

namespace Jaltalia.PersistenceFramework
{
    public static class EntityBasedTenantManager
    {
        /// <summary>
        /// True only between Initialize and Reset, so Reset leaves alone a helper installed
        /// directly through TenantManager.Initialize.
        /// </summary>
        private static bool initialized = false;

        public static void Reset()
        {
            if (TenantManager.Enabled && initialized)
            {
                // Switching Enabled from true to false already makes TenantManager reset itself,
                // which drops the helper and its cached tenant rows.
                TenantManager.Enabled = false;
                TenantManager.Reset();
                initialized = false;
            }
        }

        public static event EventHandler<TenantChangingEventArgs> TenantChanging;
        public static event EventHandler<EventArgs> TenantChanged;

        public static ITenant Current { get => TenantManager.Current; set => TenantManager.Current = value; }
        public static ITenant Neutral => NeutralTenant.Instance;

        public static void SetTenant(long tenantId) => TenantManager.SetTenant(tenantId);
        public static void SetTenant(string tenantId) => TenantManager.SetTenant(tenantId);

        public static ITenantHelper Initialize<TEntity>()
            where TEntity : BusinessEntityBase, ISetupEntity, ITenant, new()
        {
            // Clears any earlier entity-based helper first, so TenantManager.Initialize below
            // accepts the new one; a helper installed by other code still makes it throw.
            Reset();
            initialized = true;

            return TenantManager.Initialize(new EntityBasedTenantHelper<TEntity>());
        }

        private sealed class EntityBasedTenantHelper<TEntity> : ITenantHelper
            where TEntity : class, ISetupEntity, ITenant
        {
            /// <summary>
            /// Filled on the first lookup and cleared by ITenantHelper.Reset.
            /// </summary>
            private System.Collections.Generic.IList<TEntity> tenants;

            private System.Collections.Generic.IList<TEntity> GetTenants() => DataContext.Neutral.GetList<TEntity>();
            private ITenant GetTenant(System.Func<TEntity, bool> selector) =>
                LazyInitializer.EnsureInitialized(ref tenants, GetTenants).FirstOrDefault(selector);

            bool ITenantHelper.CurrentTenantChanging(ITenant newTenant)
            {
                if (TenantChanging is null)
                    return true;

                var args = new TenantChangingEventArgs(newTenant);
                // Every handler sees the same args, so any one of them setting Cancel stops the
                // switch.
                TenantChanging?.Invoke(this, args);

                return !args.Cancel;
            }

            void ITenantHelper.CurrentTenantChanged() => TenantChanged?.Invoke(this, System.EventArgs.Empty);
            ITenant ITenantHelper.GetTenant(string identifier) => GetTenant(t => t.StringIdentifier == identifier);
            ITenant ITenantHelper.GetTenant(long identifier) => GetTenant(t => t.NumericalIdentifier == identifier);

            void ITenantHelper.Reset() => tenants = null;
        }
    }
}
