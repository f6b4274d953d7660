/*
 * Combines the mock sub-queries for a root entity and for its aggregate members into one object
 * query that holds at most one sub-query per entity type. Callbacks for metadata and rows are
 * routed to the sub-query whose table identifier matches, compared case-insensitively; rows of
 * unknown tables are skipped. StoreQueryResult does nothing, so the captured MockInfo results stay
 * in the sub-queries, and enumerating this object yields all of them in the order the sub-queries
 * were added.
 */
namespace Jaltalia.PersistenceFramework.Internal {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Xml;
    using Jaltalia.Data.Interfaces;
    using Jaltalia.Serialization;

    internal sealed class MockQuery : IObjectQuery, IEnumerable<MockInfo>  {
        private readonly List<IMockQuery> queries = new List<IMockQuery>();

        internal MockQuery(IMockQuery subQuery) {
            AddQuery(subQuery);
        }

        /// <summary>
        /// Adds sub-queries depth-first. The check on EntityType stops the recursion when entity
        /// types reference each other, and it keeps only the first sub-query for a type.
        /// </summary>
        private void AddQuery(IMockQuery subQuery) {
            if (queries.Exists(query => query.EntityType == subQuery.EntityType)) {
                return;
            }

            queries.Add(subQuery);

            foreach (var query in subQuery.CreateReferenceQueries()) {
                AddQuery(query);
            }
        }

        /// <summary>
        /// Returns null when no sub-query owns the table, which the callbacks treat as "ignore".
        /// </summary>
        private IMockQuery GetQuery(string table) => queries.FirstOrDefault(q => StringComparer.OrdinalIgnoreCase.Equals(q.TableCache.Identifier.Identifier, table));

        ITableCache IObjectQuery.TableCache => null;

        void IObjectQuery.MetadataCallback(MetaTable metaTable) {
            var subQuery = GetQuery(metaTable.Identifier.Identifier);

            if (subQuery != null) {
                subQuery.MetadataCallback(metaTable);
            }
        }

        void IObjectQuery.ObjectDeserializationCallback(XmlReader xmlReader) {
            var subQuery = GetQuery(xmlReader.Name);

            if (subQuery != null) {
                subQuery.ObjectDeserializationCallback(xmlReader);
                return;
            }

            // Moves the reader past the unowned element, so the caller's loop does not see it
            // again.
            xmlReader.Skip();
        }

        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters) {
            foreach (var query in queries) {
                query.Prepare(parameters);
            }
        }

        void IObjectQuery.StoreQueryResult() {
        }

        public IEnumerator<MockInfo> GetEnumerator() => queries.SelectMany(query => query.Result).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
