/*
 * Runs a SQL command through the data cache and turns the returned XML stream into a list of
 * TResult values. The constructor starts compiling the in-memory projection on a background task
 * while the query runs. Retrieve passes RetrieveCore to DataCache.QueryData. RetrieveCore walks
 * the root element, and ReadDataTable feeds each DataRow through the shared row reader and the
 * compiled projection into queryResult. When automatic refresh of transactional data is
 * configured, reference lists are then loaded for the entity properties of the results. The
 * reference metadata is static, so it is computed once per closed TResult type and shared by all
 * instances.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Xml;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using System.Linq;
using System.Threading;
using System;
using System.Threading.Tasks;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
    /// <summary>
    /// Class that executes a command on a persistence framework and retrieves the result as a read-only collection.
    /// </summary>
    /// <typeparam name="TResult">The result type.</typeparam>
    [SuppressMessage("Microsoft.Design", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal sealed class CollectionQueryResultRetriever<TResult> : QueryResultRetrieverBase<IEnumerable<TResult>>
    {
        /// <summary>
        /// Static fields are separate for each closed generic type and are filled lazily by
        /// InitializeReferences. referenceMembers stays null when TResult has no
        /// root-plus-references shape.
        /// </summary>
        private static bool referencesInitialized;
        private static PropertyInfo rootProperty;
        private static IList<IReferenceMemberInfoInternal> referenceMembers;
        private readonly int? maxRows;
        private readonly int? maxStringLength;
        private readonly CollectionResultRowReader rowReader;
        private readonly Task<Func<IDatabaseResultRow, TResult>> projectionBuilder;
        private readonly List<TResult> queryResult;
        private readonly CancellationToken cancellationToken;
        private readonly TimeSpan? timeout;

        #region ' Constructors '

        internal CollectionQueryResultRetriever(SqlCommandData command, IPersistenceFrameworkMapper mapper,
            int? maxRows, int? maxStringLength, CancellationToken cancellationToken, TimeSpan? timeout)
            : base(command, mapper)
        {
            // Compilation runs on the thread pool in parallel with the query. ReadDataTable blocks
            // on its Result only when the first row arrives, and Dispose waits for it.
            this.projectionBuilder = Task.Run(() => command.GetInMemoryProjection<TResult>().Compile());
            this.maxRows = ReviseMaxIntegerValue(maxRows);
            this.maxStringLength = ReviseMaxIntegerValue(maxStringLength);
            this.cancellationToken = cancellationToken;
            this.timeout = timeout;
            rowReader = new CollectionResultRowReader(mapper);
            // A null limit gives an initial capacity of 0; the list still grows as rows are added.
            queryResult = new List<TResult>(this.maxRows.GetValueOrDefault());
        }

        #endregion

        #region ' Methods '
        private static int? ReviseMaxIntegerValue(int? max)
        {
            // Treats int.MaxValue as "no limit". For example, null becomes int.MaxValue and
            // returns null, 500 returns 500, and int.MaxValue returns null.
            return max.GetValueOrDefault(int.MaxValue) >= int.MaxValue ? null : max;
        }

        public sealed override void Dispose()
        {
            base.Dispose();
            // A Task can only be disposed once it has completed, so the wait must come first. Any
            // compile failure surfaces here as an AggregateException.
            projectionBuilder.Wait();
            projectionBuilder.Dispose();
        }

        /// <summary>
        /// Expects the reader on the DataTable start element and leaves it on the node after the
        /// table's end element.
        /// </summary>
        private void ReadDataTable(XmlReader reader)
        {
            // Moves into the table. If the next node is already the root end, the table was empty
            // and no row is read.
            if (!reader.Read()) throw WrongXmlFormat("???");
            if (reader.LocalName == "root") return;

            var projection = projectionBuilder.Result;
            while (reader.LocalName == "DataRow")
            {
                // The same reader instance is returned for every row and overwritten on the next
                // call, so the projection must consume its values immediately.
                IDatabaseResultRow row = rowReader.ReadXml(reader);
                if (row == null) throw WrongXmlFormat(reader.Name);
                queryResult.Add(projection(row));
                // Skip moves past the whole DataRow element to its next sibling, which ends the
                // loop once it is no longer a DataRow.
                reader.Skip();
            }
            switch (reader.LocalName)
            {
                case "DataTable":
                    // Steps past the DataTable end element so that RetrieveCore can check for the
                    // root end tag.
                    if (!reader.Read()) throw WrongXmlFormat("???");
                    break;
                case "FaultException.FaultDetail":
                    throw ServiceModel.ExceptionConverter.GetOriginalException(reader);
                default:
                    throw WrongXmlFormat(reader.LocalName);
            }
        }

        internal sealed override IEnumerable<TResult> Retrieve()
        {
            // Constraints are off and metadata is excluded because only row values are read. The
            // maximum row count and string length are null when unlimited.
            QueryDataParameter queryParameter = new QueryDataParameter
            {
                ApplyConstraints = false,
                DatabaseName = Database,
                MaxRecordCount = maxRows,
                MaxStringLength = maxStringLength,
                MetadataOption = MetadataOption.ExcludeMetadata,
                Parameters = Parameters,
                SqlCommand = Command,
                CommandTimeout = timeout
            };
            DataCache.QueryData(RetrieveCore, queryParameter, cancellationToken);
            // Reference loading depends on the configuration flag and runs after all rows have
            // been projected.
            if (FrameworkConfig.Cache.AutoRefreshTransactionalData)
            {
                LoadReferences();
            }
            return queryResult;
        }

        private void RetrieveCore(Stream stream)
        {
            using (XmlReader reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.One))
            {
                // Positions the reader on the root element, then on its first child, which decides
                // how the response is handled.
                if (!reader.ReadToFollowing("root")) throw WrongXmlFormat("root");
                if (!reader.Read()) throw WrongXmlFormat("???");
                switch (reader.LocalName)
                {
                    case "DataTable":
                        ReadDataTable(reader);
                        // A well-formed table must be followed directly by the root end tag.
                        if (reader.LocalName != "root") throw WrongXmlFormat(reader.LocalName);
                        break;
                    case "FaultException.FaultDetail":
                        throw ServiceModel.ExceptionConverter.GetOriginalException(reader);
                    case "NewDataSet":
                        return; // NewDataSet is always empty.
                    default:
                        throw WrongXmlFormat(reader.LocalName);
                }
                // Reads the rest of the stream to its end before the reader is disposed.
                while (!reader.EOF)
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// The flag is set first, so every early return still counts as initialized and the work is
        /// never repeated. No references are loaded when TResult is itself an entity or has fewer
        /// than two entity-typed properties. Otherwise the first such property is the root, and
        /// only the root's reference members whose member type matches one of the other properties
        /// are kept. For example, with properties Order o and Customer c, o is the root, and Order
        /// references of type Customer are kept.
        /// </summary>
        private static void InitializeReferences()
        {
            referencesInitialized = true;
            if (typeof(IBusinessEntity).IsAssignableFrom(typeof(TResult)))
            {
                return;
            }
            IList<PropertyInfo> entityProperties =
                typeof(TResult).GetProperties()
                    .Where(property => typeof(IBusinessEntity).IsAssignableFrom(property.PropertyType))
                    .ToList();
            if (entityProperties.Count <= 1)
            {
                return;
            }
            rootProperty = entityProperties[0];
            IList<Type> referencedTypes = entityProperties.Skip(1).Select(property => property.PropertyType).ToList();
            referenceMembers = DataContextHelper.GetHelper(rootProperty.PropertyType).References
                .Where(reference => referencedTypes.Contains(reference.MemberType)).OfType<IReferenceMemberInfoInternal>().ToList();
        }

        private void LoadReferences()
        {
            if (!referencesInitialized)
            {
                InitializeReferences();
            }
            if (referenceMembers == null)
            {
                return;
            }
            // One root per result item, read through the root property. Each reference member then
            // loads its lists for all roots in one call.
            IList<IBusinessEntity> roots = queryResult.Select(item => (IBusinessEntity) rootProperty.GetValue(item)).ToList();
            foreach (IReferenceMemberInfoInternal member in referenceMembers)
            {
                member.LoadLists(roots, true);
            }
        }
        #endregion
    }
}
