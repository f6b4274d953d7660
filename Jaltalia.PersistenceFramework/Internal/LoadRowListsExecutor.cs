/*
 * Resolves a batch of index keys to row lists for one key definition, reusing cached lists where
 * possible and querying the database once for the rest. Prepare walks the keys in order. Each key
 * yields a list at once (an already-cached list, a list over a single cached primary row, a new
 * empty list, or a list built from rows already in TableCache), or else it is queued in missing
 * with a query parameter. AddMissing runs one MultiEntityQuery for the queued keys, stores the
 * results, and builds their lists in chunks under the write lock. Lists are appended as they are
 * resolved, so queued keys come after the others in the result. Invalidate is a separate path over
 * the same keys and cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Jaltalia.Data.Interfaces;
using Jaltalia.Locking;


namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class LoadRowListsExecutor<TData>
        where TData : class, new()
    {
        /// <summary>
        /// Keys that Prepare could not resolve from the cache, each paired with the query parameter
        /// built for it.
        /// </summary>
        private readonly List<KeyValuePair<EntityKey, QueryObjectsParameter>> missing;
        private readonly IList<RowListManager<TData>> result;
        private readonly IList<EntityKey> keys;
        private readonly bool newList;
        private readonly bool mustRefresh;
        private readonly DataContextBase context;
        private readonly ITableCache rootCache;
        private readonly KeyDefinition<TData> keyDefinition;
        private readonly ICache<EntityKey, RowListManager<TData>> cachedRowLists;
        private readonly bool isBulkLoading;
        /// <summary>
        /// Field initializers run at construction, so EnsureSetupLoaded is called for every
        /// executor, including one used only for Invalidate.
        /// </summary>
        private readonly bool hasMetaData = PersistenceInfo<TData>.HasMetadata;
        private readonly bool isSetup = TableCache<TData>.EnsureSetupLoaded();
        private readonly bool skipLoadingReferencesForNewEntities;

        /// <summary>
        /// A scratch instance: SetAndReviseKey writes each key into it and CreateQueryParameter
        /// reads it back, so a key's query parameter must be built before the next key is set.
        /// </summary>
        private readonly TData data = new TData();

        internal LoadRowListsExecutor(IList<EntityKey> keys, bool newList, bool mustRefresh, DataContextBase context,
            ITableCache rootCache, KeyDefinition<TData> keyDefinition,
            ICache<EntityKey, RowListManager<TData>> cachedRowLists, bool isBulkLoading)
        {
            this.keys = keys;
            this.newList = newList;
            this.mustRefresh = mustRefresh;
            this.context = context;
            this.rootCache = rootCache;
            this.keyDefinition = keyDefinition;
            this.cachedRowLists = cachedRowLists;
            this.isBulkLoading = isBulkLoading;

            // Speed options exist only on a DataContext; for any other context the skip flag is
            // false.
            var options = (context as DataContext)?.SpeedOptions;
            this.skipLoadingReferencesForNewEntities =
                options?.HasFlag(DataContextSpeedOptions.SkipLoadingReferencesForNewEntities) ?? false;

            missing = new List<KeyValuePair<EntityKey, QueryObjectsParameter>>(keys.Count);
            result = new List<RowListManager<TData>>(keys.Count);
        }

        internal IList<RowListManager<TData>> Load()
        {
            Prepare();

            if (missing.Count > 0)
                AddMissing();

            return result;
        }

        private void Prepare()
        {
            //Performance
            Lazy<ILookup<EntityKey, RowManager<TData>>> lazyLookup = null;
            // A lookup of all cached rows by key helps only with several keys and no refresh. It
            // is built lazily, at most once, when a non-primary key first needs it.
            if (!mustRefresh && keys.Count > 1)
                lazyLookup = new Lazy<ILookup<EntityKey, RowManager<TData>>>(() => TableCache<TData>.Rows.ToLookup(row => row.GetKey(keyDefinition, context)));

            foreach (var key in keys)
            {
                var locatingKey = keyDefinition.SetAndReviseKey(this.data, key);

                //ReadLock
                if (hasMetaData && !mustRefresh)
                {
                    using (TableCache<TData>.Lock(SlimLockState.Read))
                    {
                        if (cachedRowLists.TryGetItem(locatingKey, out var existingList))
                        {
                            result.Add(existingList);
                            continue;
                        }
                    }

                    // Primary index: an already-cached row gets a single-row list under the row's
                    // own key. With newList an empty list is created. Otherwise the key falls
                    // through to missing.
                    if (keyDefinition.IsPrimary)
                        //WriteLock
                        using (TableCache<TData>.Lock(SlimLockState.Write))
                        {
                            //Duplicate test because of slow status
                            if (TableCache<TData>.Rows.TryGetItem(locatingKey, out var singleRow))
                            {
                                result.Add(cachedRowLists.GetOrAdd(singleRow.Key,
                                    (k) => new RowListManager<TData>(k, keyDefinition, singleRow)));
                                continue;
                            }
                            else if (newList)
                            {
                                result.Add(cachedRowLists.GetOrAdd(locatingKey, CreateEmptyListManager));
                                continue;
                            }
                        }
                    else if (isSetup || newList)
                        //WriteLock
                        using (TableCache<TData>.Lock(SlimLockState.Write))
                        {
                            // Checked again under the write lock, because another thread may have
                            // added the list after the read lock was released.
                            if (!cachedRowLists.TryGetItem(locatingKey, out RowListManager<TData> rowList))
                            {
                                // New lists can skip loading rows when the speed option is set.
                                // With a single key lazyLookup is null, so rows is null here.
                                var rows = (newList && skipLoadingReferencesForNewEntities) ? Array.Empty<RowManager<TData>>() : lazyLookup?.Value[locatingKey];
                                rowList = new RowListManager<TData>(
                                    new RowListFilter<TData>(locatingKey, keyDefinition), rows, isBulkLoading);
                                // GetOrAdd keeps whatever list the cache holds for the key; the
                                // freshly built list is used only if none is there.
                                rowList = cachedRowLists.GetOrAdd(locatingKey, (dummy) => rowList);
                            }

                            result.Add(rowList);
                            continue;
                        }
                }

                missing.Add(new KeyValuePair<EntityKey, QueryObjectsParameter>(locatingKey,
                    keyDefinition.CreateQueryParameter(data, false)));
            }
        }

        private void AddMissing()
        {
            var query = new MultiEntityQuery<TData>(missing.Select(item => item.Value).ToList());
            // Results are stored before the lookup below is built, so the rows it finds include
            // the ones just queried.
            DataCache.ExecuteQuery(query).StoreQueryResult();

            IDictionary<LockKey, LockInfo> lockInfos = null;
            ILookup<EntityKey, RowManager<TData>> lookup = null;
            // For a single missing key neither the lookup nor the lock infos are built, so its
            // list is created with null rows.
            if (missing.Count > 1)
            {
                using (TableCache<TData>.Lock(SlimLockState.Read))
                {
                    //Performance
                    lookup = TableCache<TData>.Rows.ToLookup(row => row.GetKey(keyDefinition, context));
                }

                // Lock infos are fetched only when there is a root cache. Duplicate lock keys keep
                // the first entry.
                if (rootCache != null)
                    lockInfos = DataCache.ListLocks(new ListLocksRequest(DataCache.AccessedDatabaseNames))
                        .ToLookup(item => item.Key)
                        .ToDictionary(group => group.Key, group => group.First());
            }

            // The write lock is taken per chunk of 100, not once for the whole batch. Lock infos
            // are applied with the first chunk only.
            foreach (var chunk in missing.GetChunks(chunkSize: 100))
            {
                AddMissingChunk(lockInfos, lookup, chunk);
                //We don't need to query the lock infos again for next chunk
                lockInfos = null;
            }
        }

        private void AddMissingChunk(IDictionary<LockKey, LockInfo> lockInfos,
            ILookup<EntityKey, RowManager<TData>> lookup, IEnumerable<KeyValuePair<EntityKey, QueryObjectsParameter>> missingChunk)
        {
            using (TableCache<TData>.Lock(SlimLockState.Write))
            {
                if (rootCache != null && lockInfos != null)
                {
                    rootCache.UpdateLockInfo(lockInfos);
                }

                foreach (var item in missingChunk)
                {
                    var locatingKey = item.Key;
                    // Without metadata the key is passed through SetAndReviseKey again before
                    // lookup; with metadata it is used as stored.
                    if (!hasMetaData)
                        locatingKey = keyDefinition.SetAndReviseKey(this.data, locatingKey);

                    //Duplicate test because of slow status
                    if (!cachedRowLists.TryGetItem(locatingKey, out RowListManager<TData> rowList))
                    {
                        rowList = new RowListManager<TData>(new RowListFilter<TData>(locatingKey, keyDefinition),
                            lookup?[locatingKey], isBulkLoading);
                        rowList = cachedRowLists.GetOrAdd(locatingKey, (dummy) => rowList);
                    }

                    result.Add(rowList);
                }
            }
        }

        private RowListManager<TData> CreateEmptyListManager(EntityKey key)
        {
            return new RowListManager<TData>(key, keyDefinition, null);
        }

        /// <summary>
        /// Collects the controllers returned by invalidating each key's cached list and each cached
        /// row with that key. Returns an empty array when there are none.
        /// </summary>
        internal IEnumerable<IContextAwareController> Invalidate()
        {
            IList<IContextAwareController> result = null;
            void add(IEnumerable<IContextAwareController> controllers)
            {
                // Empty sequences are skipped, and the list is created only on first use.
                if (controllers.Any())
                    (result ??= new List<IContextAwareController>()).Add(controllers);
            }

            ILookup<EntityKey, RowManager<TData>> lookup;
            using (TableCache<TData>.Lock(SlimLockState.Read))
            {
                //Performance
                lookup = TableCache<TData>.Rows.ToLookup(row => row.GetKey(keyDefinition, context));
            }

            foreach (var item in keys)
            {
                var locatingKey = keyDefinition.SetAndReviseKey(this.data, item);
                using (TableCache<TData>.Lock(SlimLockState.Read))
                {
                    if (cachedRowLists.TryGetItem(locatingKey, out RowListManager<TData> rowList))
                        add(rowList.Invalidate());
                }
                foreach (var row in lookup[locatingKey])
                    add(row.Invalidate());
            }

            return result ?? Array.Empty<IContextAwareController>();
        }
    }
}
