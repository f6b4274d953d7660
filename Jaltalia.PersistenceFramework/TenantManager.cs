/*
 * Tracks the current tenant for each logical flow of execution. The active tenant's numerical id
 * sits in the logical call context, and a thread-local ITenantInfo caches the matching object.
 * CurrentTenantInfo rebuilds that cache whenever the stored id and the cached tenant disagree.
 * Tenant objects are resolved through the installed ITenantHelper and kept in a shared list.
 * Initialize installs the helper and turns the system on. Reset clears the helper, the cache, the
 * known tenants and the stored id.
 */
using Jaltalia.PersistenceFramework.Internal;

using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Threading;

namespace Jaltalia.PersistenceFramework
{
    public static class TenantManager
    {
        /// <summary>
        /// Cache of resolved tenants shared by all threads; reads and writes happen under a lock on
        /// the list itself.
        /// </summary>
        private static readonly List<ITenantInfo> knownTenants = new List<ITenantInfo>();
        private static readonly Func<ITenantInfo> getNeutralTenant = () => NeutralTenant.Instance;

        private static ITenantHelper helper = null;
        private static ThreadLocal<ITenantInfo> currentTenantInfo = new ThreadLocal<ITenantInfo>(getNeutralTenant);
        private static bool enabled = false;

        internal static ITenantInfo CurrentTenantInfo
        {
            get
            {
                var currentInfo = currentTenantInfo.Value;
                var currentId = GetCurrentTenantData();

                // Example: the call context holds 5 while this thread cached tenant 3, so tenant 5
                // is resolved and cached.
                if (currentId.HasValue)
                {
                    var id = currentId.GetValueOrDefault();
                    if (currentInfo.Tenant.NumericalIdentifier != id)
                        return currentTenantInfo.Value = GetTenantInfo(id);
                    return currentInfo;
                }
                else if (!currentInfo.IsNeutral)
                    return currentTenantInfo.Value = NeutralTenant.Instance;
                return currentInfo;
            }
        }

        public static ITenant Current
        {
            get => CurrentTenantInfo.Tenant;
            set
            {
                // While the system is disabled the only tenant that can be set is the neutral one.
                if (!enabled && !ReferenceEquals(value, NeutralTenant.Instance))
                    throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemDisabled);

                // Turns null into the neutral tenant and moves a business entity into the neutral
                // read-only context, so the reference check below matches cached tenants.
                var newTenant = MakeNeutral(value);
                if (ReferenceEquals(newTenant, CurrentTenantInfo.Tenant))
                    return;

                // A veto from the helper leaves the current tenant unchanged and raises no changed
                // event.
                if (!Helper.CurrentTenantChanging(newTenant))
                    return;

                SetCurrentTenantInfo(GetTenantInfo(newTenant));
                Helper.CurrentTenantChanged();
            }
        }

        public static bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;

                // Reset always clears enabled first; turning the system on this way leaves no
                // helper, so Helper throws until Initialize runs.
                Reset();
                enabled = value;
            }
        }

        public static ITenantHelper Helper
        {
            get
            {
                // A disabled system with no helper returns null here instead of throwing.
                if (helper is null && enabled)
                    throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemNotInitialized);
                return helper;
            }
        }

        public static ITenant Neutral => NeutralTenant.Instance;
        internal static ITenantInfo NeutralInfo => NeutralTenant.Instance;

        private static ITenantInfo GetOrAdd(Predicate<ITenantInfo> match, Func<ITenant> tenantFactory, object tenantId)
        {
            ITenantInfo result;
            lock (knownTenants)
                result = knownTenants.Find(match);

            if (result != null)
                return result;

            // The factory runs outside the lock, so two threads can both build the same tenant;
            // the second lookup below keeps the first one that was stored.
            var tenant = tenantFactory();
            if (tenant is null)
                throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantNotFound, tenantId.ToString());
            tenant = MakeNeutral(tenant);

            lock (knownTenants)
            {
                result = knownTenants.Find(match);
                if (result != null)
                    return result;

                knownTenants.Add(result = new TenantInfo(tenant));
                return result;
            }
        }

        private static ITenant MakeNeutral(ITenant tenant)
            => tenant is IBusinessEntity dbe ? (ITenant)dbe.FastInContext(NeutralTenant.Instance.ReadOnlyContext) : tenant ?? NeutralTenant.Instance;

        private static void SetCurrentTenantInfo(ITenantInfo tenantInfo)
        {
            currentTenantInfo.Value = tenantInfo;
            // The neutral tenant removes the slot rather than storing an id, which is what makes
            // CurrentTenantInfo fall back to neutral.
            SetCurrentTenantData(tenantInfo.IsNeutral ? (long?)null : tenantInfo.Tenant.NumericalIdentifier);
        }

        internal static ITenantInfo GetTenantInfo(ITenant tenant)
        {
            if (tenant is null || ReferenceEquals(tenant, NeutralTenant.Instance))
                return NeutralTenant.Instance;

            var tenantInNeutralContext = MakeNeutral(tenant);
            return GetOrAdd(tenantInfo => ReferenceEquals(tenantInfo.Tenant, tenantInNeutralContext), () => tenantInNeutralContext, tenantInNeutralContext);
        }

        internal static ITenantInfo GetTenantInfo(long tenantId)
        {
            // While disabled, every id resolves to the neutral tenant without asking the helper.
            if (!enabled)
                return NeutralTenant.Instance;

            return GetOrAdd(tenantInfo => tenantInfo.Tenant.NumericalIdentifier == tenantId, () => Helper.GetTenant(tenantId), tenantId);
        }

        internal static ITenantInfo GetTenantInfo(string tenantId)
        {
            if (!enabled)
                return NeutralTenant.Instance;

            return GetOrAdd(tenantInfo => tenantInfo.Tenant.StringIdentifier == tenantId, () => Helper.GetTenant(tenantId), tenantId);
        }

        internal static void Reset()
        {
            enabled = false;
            // The helper and the thread-local cache are swapped out before the old ones are reset
            // and disposed, so new readers never reach a disposed cache.
            var oldHelper = Interlocked.Exchange(ref helper, null);
            SetCurrentTenantData(null);
            var oldTenantInfo = Interlocked.Exchange(ref currentTenantInfo, new ThreadLocal<ITenantInfo>(getNeutralTenant));
            lock (knownTenants)
                knownTenants.Clear();

            if (oldHelper != null)
                oldHelper.Reset();

            oldTenantInfo?.Dispose();
        }

        public static ITenantHelper Initialize(ITenantHelper tenantHelper)
        {
            Check.Argument(tenantHelper, nameof(tenantHelper));
            // A second call with the same helper is accepted; a different helper throws until
            // Reset clears the first one.
            if (Interlocked.CompareExchange(ref helper, tenantHelper, null) != null && !ReferenceEquals(helper, tenantHelper))
                throw ExceptionBuilder.InvalidOperation(InternalErrors.TenantSystemAlreadyInitialized);
            if (tenantHelper != null)
                enabled = true;

            return tenantHelper;
        }

        public static ITenant GetTenant(long tenantId) => GetTenantInfo(tenantId).Tenant;
        public static ITenant GetTenant(string tenantId) => GetTenantInfo(tenantId).Tenant;

        public static void SetTenant(long tenantId)
        {
            // Compares ids first, so asking for the id that is already current loads nothing and
            // raises no events.
            if (Current.NumericalIdentifier == tenantId)
                return;

            Current = GetTenant(tenantId);
        }

        public static void SetTenant(string tenantId)
        {
            // A null, empty or whitespace id switches to the neutral tenant.
            if (string.IsNullOrWhiteSpace(tenantId))
            {
                Current = NeutralTenant.Instance;
                return;
            }

            if (Current.StringIdentifier == tenantId)
                return;

            Current = GetTenant(tenantId);
        }

        private static void SetCurrentTenantData(long? tenantId)
        {
            // Logical call context data travels with the logical call, so the id reaches calls
            // made from this one.
            if (tenantId.HasValue)
                CallContext.LogicalSetData(tenantSlot, tenantId);
            else
                CallContext.FreeNamedDataSlot(tenantSlot);
        }

        private static long? GetCurrentTenantData() => CallContext.LogicalGetData(tenantSlot) as long?;

        private const string tenantSlot = "kpf_tenant";
    }
}
