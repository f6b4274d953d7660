/*
 * Records the raw XML of the rows of one entity type that match a fixed key. Prepare turns the key
 * into a query parameter without metadata. The deserialization callback keeps each row's outer
 * XML, together with its dotted primary key and the last metadata received. CreateReferenceQueries
 * finds the aggregate-member references whose key fields all map onto this key, and it builds a
 * sub-query for each of them with the same key value.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Jaltalia.Data.Interfaces;
    using Jaltalia.Reflection;
    using Jaltalia.Serialization;

    internal sealed class MockSubQuery<TEntity, TData> : IMockQuery, IObjectQuery where TEntity : class, IBusinessEntity<TData> where TData : class, new() {
        private readonly EntityKey key;
        private readonly KeyDefinition<TData> keyDefinition;
        private readonly IList<MockInfo> result = new List<MockInfo>();
        private MetaTable loadedMetaTable;

        internal MockSubQuery(IEnumerable<IFieldInfo> keyFields, EntityKey key) {
            keyDefinition = ReferenceHelper.DefineKey(keyFields.Cast<DataMemberInfoBase<TData>>().ToArray());
            this.key = key;
        }

        /// <summary>
        /// Maps each of this key's fields to the field at the same position in the reference's
        /// other side, and stops at the first field the reference does not contain. For example,
        /// with key [A, B], mine [B, A] and theirs [Y, X], the result is [X, Y].
        /// </summary>
        private IEnumerable<IFieldInfo> MapKeyFields(IReferenceInfo<TData> reference) {
            var myKeyDef = reference.MyKeyDefinition.ToList();

            foreach (var keyInfo in keyDefinition) {
                var index = myKeyDef.IndexOf(keyInfo as IFieldInfo);

                if (index < 0) {
                    yield break;
                }

                yield return reference.TheirKeyDefinition.ElementAt(index);
            }
        }

        IEnumerable<IMockQuery> IMockQuery.CreateReferenceQueries() {
            foreach (var reference in EntityInfo<TEntity, TData>.ReferenceInfos) {
                if (!reference.IsAggregateMember) {
                    continue;
                }

                var keyFields = MapKeyFields(reference);

                // A shorter sequence means some key field could not be mapped, so only references
                // that cover the whole key get a sub-query.
                if (keyFields.Count() == keyDefinition.Length) {
                    yield return DataContextHelper.GetHelper(reference.MemberType).CreateMockQuery(keyFields, key);
                }
            }
        }

        Type IMockQuery.EntityType => typeof(TEntity);

        IList<MockInfo> IMockQuery.Result => result;

        void IObjectQuery.ObjectDeserializationCallback(XmlReader xmlReader) {
            // Compares the element name with the table identifier exactly, and throws a
            // data-out-of-range error on a mismatch.
            if (xmlReader.Name != PersistenceInfo<TData>.TableInfo.Identifier) {
                throw ExceptionBuilder.DataOutOfRange(InternalErrors.TableIdentifierDoesNotMatchQuery, xmlReader.Name, PersistenceInfo<TData>.TableInfo.Identifier);
            }

            do {
                // ReadOuterXml consumes the whole element, and a separate reader then parses that
                // copy into TData. This lets the row be deserialized while its raw XML is kept for
                // the MockInfo.
                var xmlObject = xmlReader.ReadOuterXml();
                using (var primaryReader = SerializationHelper.CreateXmlReader(xmlObject)) {
                    primaryReader.MoveToContent();
                    var entity = PersistenceInfo<TData>.ReadXmlData(primaryReader);
                    var currentKey = PersistenceInfo<TData>.PrimaryKey.GetKey(entity);

                    if (entity != null && currentKey != null) {
                        result.Add(new MockInfo(loadedMetaTable, currentKey.ToString("."), xmlObject));
                        continue;
                    }
                }

                xmlReader.Skip();
            }
            while (xmlReader.Name == PersistenceInfo<TData>.TableInfo.Identifier);
        }

        ITableCache IObjectQuery.TableCache => TableCache<TData>.Instance;

        void IObjectQuery.MetadataCallback(MetaTable metaTable) {
            PersistenceInfo<TData>.MetadataArrived(metaTable);
            // Stored so that rows arriving later carry the table metadata; rows read before any
            // metadata get null.
            loadedMetaTable = metaTable;
        }

        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters) {
            var data = new TData();
            // Builds a throwaway TData whose key fields hold the fixed key. The query parameter is
            // then derived from it with metadata excluded.
            keyDefinition.SetKey(data, key);
            var queryObjectParameter = keyDefinition.CreateQueryParameter(data, false);
            queryObjectParameter.MetadataOption = MetadataOption.ExcludeMetadata;
            parameters.Add(queryObjectParameter);
        }

        void IObjectQuery.StoreQueryResult() {
        }
    }
}
