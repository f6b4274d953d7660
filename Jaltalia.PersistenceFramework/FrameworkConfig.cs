/*
 * Holds process-wide persistence settings in static members, several of which forward to shared
 * state: AutoRefreshSuppressed inverts RefreshHelper.IsEnabled and IsInitialized reads DataCache.
 * Initialize hands the data access and lock manager to DataCache, sets the lock duration, clears
 * the cache, resets the tenant manager and then stores the database mapping. The two entity lock
 * limits are read from configuration on first access and cached in nullable fields, unless a
 * setter supplies a value first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jaltalia.Configuration;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework.Internal;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Jaltalia.Windows.Forms")]

namespace Jaltalia.PersistenceFramework
{
    /// <summary>
    /// The static framework configuration.
    /// </summary>
    public static class FrameworkConfig
    {
        #region Fields

        /// <summary>
        /// Null until first read or assignment; see MaxEntityLockCount and EntityLockWarningCount.
        /// </summary>
        private static int? maxEntityLockCount;
        private static int? entityLockWarningCount;

        internal const int MaxEntityLockCountDefaultValue = 200;
        internal const int EntityLockWarningCountDefaultValue = 50;

        #endregion Fields

        #region Properties

        public static PersistenceFrameworkTimeouts Timeouts { get; } = new PersistenceFrameworkTimeouts();

        public static PersistenceFrameworkCacheConfiguration Cache { get; } = new PersistenceFrameworkCacheConfiguration();

        /// <summary>
        /// Suppresses all invalidations.
        /// </summary>
        public static bool AutoRefreshSuppressed
        {
            get => !RefreshHelper.IsEnabled;
            set => RefreshHelper.IsEnabled = !value;
        }

        internal static bool EnableDataErrorInfo { get; private set; }

        internal static Func<Jaltalia.Internal.IGuiEditable, IEnumerable<IMemberInfo>> GetReadOnlyProperties { get; set; }

        public static bool IsInitialized => DataCache.IsInitialized;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ThrowSilentAggregateExceptionOnCommit { get; set; }

        public static bool LogThreadAccessForContext { get; set; }

        public static bool IsSystemUser { get; set; }

        public static int MaxDbIdentifierLength { get; set; } = Int32.MaxValue;

        public static bool ExcludeLobsFromSavePoints { get; set; }

        internal static int MaxEntityLockCount
        {
            // The first read asks configuration for a setting named maxEntityLockCount (the field
            // name via nameof) with default 200 and stores the result. Later configuration changes
            // are therefore not seen. Assigning a value before the first read skips the
            // configuration lookup entirely.
            get => maxEntityLockCount ?? (maxEntityLockCount = CreateMaxEntityLockCount(nameof(maxEntityLockCount), MaxEntityLockCountDefaultValue)).Value;
            set => maxEntityLockCount = value;
        }

        internal static int EntityLockWarningCount
        {
            // Same lazy pattern, with setting name entityLockWarningCount and default 50.
            get => entityLockWarningCount ?? (entityLockWarningCount = CreateMaxEntityLockCount(nameof(entityLockWarningCount), EntityLockWarningCountDefaultValue)).Value;
            set => entityLockWarningCount = value;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns the given items connected to this <paramref name="context"/>.
        /// </summary>
        public static IEnumerable<TEntity> InContext<TEntity>(this IEnumerable<TEntity> entities, DataContextBase context)
            where TEntity : class, IBusinessEntity
        {
            // The method is not an iterator, so the null and disposed checks run at call time. The
            // per-entity FastInContext conversion runs only as the result is enumerated.
            Check.Argument(context, nameof(context)).CheckDisposed();
            return Check.Argument(entities, nameof(entities)).Select(entity => (TEntity)entity.FastInContext(context));
        }

        public static void CollectGarbage()
        {
            DataCache.CollectGarbage();
            EnvironmentHelper.CollectGarbage();
            DataCache.CollectGarbage();
            EnvironmentHelper.CollectGarbage();
        }

        /// <summary>
        /// The cache is cleared after the new data access and lock manager are set, and before the
        /// tenant reset and the mapping assignment. Each call therefore discards previously cached
        /// data.
        /// </summary>
        public static void Initialize(IPersistenceDataAccess dataAccess, IClientLockManager lockManager, TimeSpan entityLockDuration, IDictionary<string, string> databaseMapping, bool enableDataErrorInfo = false)
        {
            DataCache.DataAccess = dataAccess;
            DataCache.LockManager = lockManager;
            Timeouts.EntityLockDuration = entityLockDuration;
            DataCache.Clear(true);
            EntityBasedTenantManager.Reset();

            DataCache.DatabaseMapping = databaseMapping;

            EnableDataErrorInfo = enableDataErrorInfo;
        }

        public static void Initialize(IPersistenceDataAccess dataAccess, IClientLockManager lockManager, TimeSpan entityLockDuration, bool enableDataErrorInfo = false)
        {
            // Passes a null database mapping to the full overload.
            Initialize(dataAccess, lockManager, entityLockDuration, null, enableDataErrorInfo);
        }

        internal static void SetLockManager(IClientLockManager lockManager)
        {
            DataCache.LockManager = lockManager;
        }

        private static int CreateMaxEntityLockCount(string name, int defaultValue)
        {
            return ConfigurationHelper.Get(name, defaultValue);
        }

        #endregion Methods
    }
}
