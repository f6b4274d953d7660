/*
 * Collects the deserialized rows of one TData table in memory and later writes them into
 * TableCache<TData>. The callbacks forward metadata to PersistenceInfo and read consecutive row
 * elements until the element name changes. StoreQueryResult then updates the cache, either in
 * chunks under the cache's write lock or in one call without taking that lock, and it always
 * signals LastRecordArrived afterwards.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System.Collections.Generic;
    using System.Xml;
    using Jaltalia.Data.Interfaces;

    internal abstract class ObjectQueryBase<TData> where TData : class, new() {
        private readonly bool useLock;

        internal List<TData> QueryResult { get; } = new List<TData>();

        internal ObjectQueryBase(bool useLock) {
            this.useLock = useLock;
        }

        public int Count => QueryResult.Count;

        public ITableCache TableCache => PersistenceFramework.Internal.TableCache<TData>.Instance;

        public void MetadataCallback(MetaTable metaTable) => PersistenceInfo<TData>.MetadataArrived(metaTable);

        public void ObjectDeserializationCallback(XmlReader xmlReader) {
            // Validates only the first element's name; later rows are accepted while their name
            // equals the table identifier.
            PersistenceInfo<TData>.CheckTableName(xmlReader.Name);

            do {
                var data = PersistenceInfo<TData>.ReadXmlData(xmlReader);

                // Null rows are dropped, so Count can be less than the number of elements read.
                if (data != null) {
                    QueryResult.Add(data);
                }

                xmlReader.Skip();
            }
            while (xmlReader.Name == PersistenceInfo<TData>.TableInfo.Identifier);
        }

        public virtual void StoreQueryResult() {
            // An empty result skips the cache update, but LastRecordArrived below still runs.
            if (Count != 0) {
                if (useLock) {
                    StoreQueryResultChunked();
                } else {
                    StoreQueryResultUnlocked();
                }
            }

            PersistenceInfo<TData>.LastRecordArrived();
        }

        private void StoreQueryResultChunked() {
            // Takes and releases the write lock once per chunk from GetChunks(100), so the lock is
            // never held for the whole result at once.
            foreach (var chunk in QueryResult.GetChunks(100)) {
                using (PersistenceFramework.Internal.TableCache<TData>.Lock(SlimLockState.Write)) {
                    PersistenceFramework.Internal.TableCache<TData>.UpdateCache(chunk.ToList(), null, true);
                }
            }
        }

        private void StoreQueryResultUnlocked() {
            // Updates the cache without taking the cache lock itself, in one call with the whole
            // list.
            PersistenceFramework.Internal.TableCache<TData>.UpdateCache(QueryResult, null, true);
        }
    }
}
