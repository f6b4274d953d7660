/*
 * Object query contract tied to a table cache. It has hooks to prepare parameters, to receive
 * table metadata and XML-serialized objects, and to store the result. The typed variant exposes
 * the result as a list of TData.
 */
using System.Collections.Generic;
using System.Xml;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IObjectQuery
    {
        ITableCache TableCache { get; }

        void MetadataCallback(MetaTable metaTable);
        void ObjectDeserializationCallback(XmlReader xmlReader);
        void Prepare(ICollection<QueryObjectsParameter> parameters);
        void StoreQueryResult();
    }

    internal interface IObjectQuery<TData> : IObjectQuery
        where TData : class, new()
    {
        List<TData> QueryResult { get; }
    }
}
