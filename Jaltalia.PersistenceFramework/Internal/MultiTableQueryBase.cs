/*
 * Groups several object queries, keyed by their table cache, and acts as one query over many
 * tables. Prepare lets each member add its parameters in collection order. Metadata and row
 * callbacks resolve the incoming table name to its table cache through DataCache and forward to
 * that member. StoreQueryResult is left to derived classes, and TableCache is null because no
 * single table applies.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System.Collections.Generic;
    using System.Xml;
    using Jaltalia.Collections.Generic;
    using Jaltalia.Data.Interfaces;

    internal abstract partial class MultiTableQueryBase<TQuery> : JaltaliaKeyedCollection<ITableCache, TQuery>, IObjectQuery, IObjectQueryDebug where TQuery : class, IObjectQuery {
        public abstract void StoreQueryResult();
        protected sealed override ITableCache GetKeyForItem(TQuery item) {
            // Rejects a null item, because the item's table cache is the collection key.
            Check.Item(item);
            return item.TableCache;
        }

        public virtual ITableCache TableCache => null;

        public void MetadataCallback(MetaTable metaTable) {
            this[DataCache.GetTable(metaTable.TableIdentifier)].MetadataCallback(metaTable);
        }

        public void ObjectDeserializationCallback(XmlReader xmlReader) {
            // Uses LocalName, so a namespace prefix on the row element does not affect the table
            // lookup.
            this[DataCache.GetTable(xmlReader.LocalName)].ObjectDeserializationCallback(xmlReader);
        }

        public void Prepare(ICollection<QueryObjectsParameter> parameters) {
            foreach (var query in this) {
                query.Prepare(parameters);
            }
        }
    }
}
