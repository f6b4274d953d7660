/*
 * Serves the server manager contract from memory for tests. Metadata, rows and query results come
 * from embedded resources and go back either as objects or as XML streams in the server's format.
 * Rows are loaded into a static cache on first use and guarded by one lock. UpdateData changes
 * them with all-or-nothing rollback, and Reset drops them so they are read again. Sequences live
 * in a concurrent dictionary, locks go to a shared in-memory lock manager, and archive calls list
 * resource names under a prefix. The resource assemblies and prefixes must be set before any data
 * call, or Check throws.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.Mocks.Internal;
using Jaltalia.Reflection;
using Jaltalia.ServiceModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// In-memory <see cref="IJaltaliaServerManager"/> for tests. It answers from the embedded XML resources of the test assembly:
    /// <c>…Mocks.MockXml.MetaTable.{Database}.{Schema}.{Table}.xml</c> holds a <see cref="MetaTable"/> element,
    /// <c>…Mocks.MockXml.BusinessEntity.{Database}.{Schema}.{Table}[.*].xml</c> holds rows (elements named by the table identifier,
    /// one attribute per column), <c>…Mocks.MockXml.QueryData.{Database}.{Schema}.{Table}.xml</c> holds a <see cref="DataTable"/> (with schema)
    /// for the SQL that reads from that table, and <c>…Mocks.MockXml.Archiving.{Archive}.{Path}</c> holds archived files.
    /// All state is static, because every client creates its own instance.
    /// </summary>
    public sealed class JaltaliaServerManagerMock : IJaltaliaServerManager
    {
        /// <summary>
        /// Guards the row cache, LastAffectedRecords and LastChanges. Sequences use their own
        /// concurrent dictionary, and the call counters are raised with Interlocked.
        /// </summary>
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Rows per table, each row a case-insensitive column-to-text map. A table enters on first
        /// read and keeps every change until Reset.
        /// </summary>
        private static readonly Dictionary<TableIdentifier, List<Dictionary<string, string>>> tables = new Dictionary<TableIdentifier, List<Dictionary<string, string>>>();
        private static readonly ConcurrentDictionary<string, SequenceMock> sequences = new ConcurrentDictionary<string, SequenceMock>();
        /// <summary>
        /// Captures the two names after the first FROM, each with optional brackets or quotes. For
        /// "select * from [dbo].[Orders] o" the groups are dbo and Orders. A single-part name such
        /// as "from Orders" gives no match.
        /// </summary>
        private static readonly Regex fromClause = new Regex(@"\bfrom\s+[\[""]?(\w+)[\]""]?\s*\.\s*[\[""]?(\w+)[\]""]?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Raised with Interlocked so that concurrent test threads lose no count. They are read
        /// through SelectDataCalls and UpdateDataCalls.
        /// </summary>
        private static int selectDataCalls;
        private static int updateDataCalls;

        /// <summary>
        /// Each assembly and prefix pair must be set before use; the error text names
        /// MockHelper.InitializeDataAccessMocks. The table identifier is appended directly to the
        /// prefix, and the text after the prefix is read as the database name first.
        /// </summary>
        public static Assembly? MetaTableResourceAssembly { get; set; }

        public static string? MetaTableResourceBase { get; set; }

        public static Assembly? BusinessEntityResourceAssembly { get; set; }

        public static string? BusinessEntityResourceBase { get; set; }

        public static Assembly? QueryDataResourceAssembly { get; set; }

        public static string? QueryDataResourceBase { get; set; }

        /// <summary>
        /// Archived files are read from the <see cref="MetaTableResourceAssembly"/>.
        /// </summary>
        public static string? ArchivingResourceBase { get; set; }

        /// <summary>
        /// One instance for every mock, so all clients see the same locks. UpdateData also releases
        /// session locks through it.
        /// </summary>
        public static ILockManager LockManager { get; } = new MemoryLockManager();

        public static int SelectDataCalls => selectDataCalls;

        public static int UpdateDataCalls => updateDataCalls;

        /// <summary>
        /// The row count of the last UpdateData that completed. A failed update leaves the earlier
        /// value.
        /// </summary>
        public static int LastAffectedRecords { get; private set; }

        /// <summary>
        /// Stored before the changes are applied, so it holds the change set of the last call even
        /// when that call failed.
        /// </summary>
        public static ICollection<UpdateDatabase>? LastChanges { get; private set; }

        /// <summary>
        /// Clears the statistics, the changed rows (they are read again from the resources) and the sequences.
        /// </summary>
        public static void Reset()
        {
            // Taken so that no query or update sees the cache half cleared.
            lock (syncRoot)
            {
                // Emptying the cache drops every change made by UpdateData. The next access reads
                // the rows again from the resources.
                tables.Clear();
                selectDataCalls = updateDataCalls = LastAffectedRecords = 0;
                LastChanges = null;
            }
            // Sequences start over. The next request for a name creates a fresh sequence.
            sequences.Clear();
        }

        #region Resources

        /// <summary>
        /// Reads the resource anew on every call, so callers never share a MetaTable instance.
        /// </summary>
        private static MetaTable ReadMetaTable(TableIdentifier identifier)
        {
            // Read anew on each call, so no caller shares (and alters) the instance of another.
            using var reader = ResourceHelper.CreateXmlReader(Check(MetaTableResourceAssembly).CreateResourceStream(MetaTableResourceBase + identifier.Identifier)).XmlReader;
            // The resource must open with the MetaTable element. Any other root element throws an
            // XmlException instead of producing a half-read table.
            if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != DataAccessContract.MetaTableElementName)
                throw new XmlException(JaltaliaErrors.MissingXmlElement.FormatWith(DataAccessContract.MetaTableElementName));
            return new MetaTable(reader);
        }

        /// <summary>
        /// Lists tables from the names of MetaTable resources. The rest of each name is split on
        /// dots: "Db.dbo.Orders.xml" gives database Db, schema dbo and table Orders, and later
        /// parts are ignored. Names with fewer than three parts are skipped.
        /// </summary>
        private static IEnumerable<TableIdentifier> MetaTableIdentifiers =>
            Check(MetaTableResourceAssembly).GetManifestResourceNames()
                .Where(name => name.StartsWith(MetaTableResourceBase, StringComparison.Ordinal))
                .Select(name => name.Substring(MetaTableResourceBase!.Length).Split('.'))
                .Where(parts => parts.Length >= 3)
                .Select(parts => new TableIdentifier(parts[0], parts[1], parts[2]));

        /// <summary>
        /// The rows of a table; loaded from the BusinessEntity resources on first use. The caller holds <see cref="syncRoot"/>.
        /// </summary>
        private static List<Dictionary<string, string>> GetRows(TableIdentifier identifier)
        {
            // Cached rows are returned by reference. Apply therefore changes the cached table in
            // place, and later queries see those changes.
            if (tables.TryGetValue(identifier, out var rows))
                return rows;

            rows = new List<Dictionary<string, string>>();
            // The rows of each stream that the helper returns for the name are appended in turn.
            foreach (var resource in Check(BusinessEntityResourceAssembly).CreateStreamsForResource(new[] { BusinessEntityResourceBase + identifier.Identifier }, false))
            {
                using var reader = ResourceHelper.CreateXmlReader(resource).XmlReader;
                while (!reader.EOF)
                {
                    // Only elements named exactly like the identifier count as rows; the root and
                    // any other element are passed over. Each attribute becomes a column, so a
                    // column without an attribute reads as null.
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == identifier.Identifier)
                    {
                        var row = NewRow();
                        while (reader.MoveToNextAttribute())
                            row[reader.Name] = reader.Value;
                        rows.Add(row);
                    }
                    // Read also leaves the attribute position, moving on to the next node after
                    // the row element.
                    reader.Read();
                }
            }
            // The table is added only after every resource was read, so an exception while reading
            // leaves no partial table in the cache.
            tables.Add(identifier, rows);
            return rows;
        }

        /// <summary>
        /// The resource is chosen by the database and the first table after FROM. On database Db,
        /// "select * from dbo.Orders" reads the prefix plus "Db.dbo.Orders"; without a match it
        /// reads the prefix plus "Db". SQL parameters play no part.
        /// </summary>
        private static DataTable ReadQueryData(string databaseName, string sqlCommand, int? maxRecordCount)
        {
            var match = fromClause.Match(sqlCommand ?? string.Empty);
            var name = QueryDataResourceBase + databaseName + (match.Success ? "." + match.Groups[1].Value + "." + match.Groups[2].Value : string.Empty);
            var table = Check(QueryDataResourceAssembly).ReadDataTable(name);
            // Rows beyond maxRecordCount are cut from the end. A null limit keeps all rows, and 0
            // removes every row.
            while (table.Rows.Count > (maxRecordCount ?? int.MaxValue))
                table.Rows.RemoveAt(table.Rows.Count - 1);
            // Leaves every returned row in the Unchanged state.
            table.AcceptChanges();
            return table;
        }

        /// <summary>
        /// Every resource-based member passes through here, so a missing setup fails with one
        /// message that names the setup call.
        /// </summary>
        private static Assembly Check(Assembly? assembly) => assembly ?? throw new InvalidOperationException(JaltaliaErrors.MethodNotCalled.FormatWith("MockHelper.InitializeDataAccessMocks"));

        /// <summary>
        /// Column names ignore case, so query parameters and update columns find a column whatever
        /// its spelling.
        /// </summary>
        private static Dictionary<string, string> NewRow() => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Values

        /// <summary>
        /// Formats a value as the server writes it into its XML.
        /// </summary>
        private static string? ToXml(object? value) => value switch
        {
            null or DBNull => null,
            string text => text,
            byte[] bytes => Convert.ToBase64String(bytes),
            bool or DateTime or DateTimeOffset or TimeSpan or decimal or double or float => new XAttribute("v", value).Value,
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };

        /// <summary>
        /// Compares like the database: null equals nothing, text ignores case, numbers compare by value ("1.0" = "1").
        /// </summary>
        private static bool IsEqual(string? left, string? right)
        {
            // A null on either side never matches, as with SQL NULL. A null filter value therefore
            // finds no row.
            if (left == null || right == null)
                return false;
            // Texts first compare ignoring case; failing that, both sides are parsed as invariant
            // decimals. So "1.50" equals "1.5", and "1e2" equals "100" because NumberStyles.Float
            // allows exponents.
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase)
                || (decimal.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out var l)
                    && decimal.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) && l == r);
        }

        /// <summary>
        /// A column that the row lacks reads as null, the same as a column that was stored as null.
        /// </summary>
        private static string? Get(Dictionary<string, string> row, string column) => row.TryGetValue(column, out var value) ? value : null;

        /// <summary>
        /// Every parameter must match, so the parameters combine with AND. An array value matches
        /// when any of its elements matches: Status = new[] { 1, 2 } keeps rows whose Status is "1"
        /// or "2".
        /// </summary>
        private static bool Matches(Dictionary<string, string> row, QueryObjectsParameter query)
        {
            foreach (var parameter in query.Parameters)
            {
                var value = Get(row, parameter.Key);
                if (parameter.Value is Array values
                    ? !values.OfType<object>().Any(item => IsEqual(value, ToXml(item)))
                    : !IsEqual(value, ToXml(parameter.Value)))
                    return false;
            }
            // A query without parameters matches every row.
            return true;
        }

        #endregion

        /// <summary>
        /// Writes the whole response into memory under one root element and rewinds it, so the
        /// reader starts at the beginning.
        /// </summary>
        private static Stream Serialize(DataAccessXmlVersion version, string? cancellationId, Action<XmlWriter> write)
        {
            var stream = new MemoryStream();
            using (var writer = DataAccessContract.CreateXmlWriter(stream, version))
            {
                writer.WriteStartElement(DataAccessContract.SerializationRootName);
                // As on the server, an error becomes part of the XML and is thrown again by the reader.
                try
                {
                    write(writer);
                }
                catch (Exception ex) when (!ex.IsFatal())
                {
                    // Fatal exceptions pass through. Any other exception is written into the XML
                    // with the cancellation id, so the caller sees it only when reading the
                    // stream.
                    ExceptionConverter.SerializeException(ex, writer, cancellationId);
                }
                writer.WriteEndElement();
            }
            stream.Position = 0;
            return stream;
        }

        #region Query

        public Stream QueryObjects(string userIdentifier, string applicationName, ICollection<QueryObjectsParameter> parameters, string cancellationId, DataAccessXmlVersion version)
        {
            // One select call is counted, however many queries the call carries.
            Interlocked.Increment(ref selectDataCalls);
            return Serialize(version, cancellationId, writer =>
            {
                foreach (var query in parameters)
                {
                    // Metadata is read even when excluded, because its TableIdentifier names the
                    // row elements.
                    var metaTable = ReadMetaTable(query.TableIdentifier);
                    // ExcludeMetadata writes only rows, and OnlyMetadata writes only the
                    // MetaTable. Any other option writes both, with the metadata first.
                    if (query.MetadataOption != MetadataOption.ExcludeMetadata)
                        metaTable.WriteXml(writer);
                    if (query.MetadataOption == MetadataOption.OnlyMetadata)
                        continue;

                    // The lock covers both first loading and enumeration, so an UpdateData on
                    // another thread cannot change the list while it is being written out.
                    lock (syncRoot)
                    {
                        foreach (var row in GetRows(query.TableIdentifier).Where(row => Matches(row, query)))
                        {
                            // Each row becomes one element with one attribute per stored column.
                            // Null columns were never stored, so they are absent.
                            writer.WriteStartElement(metaTable.TableIdentifier);
                            foreach (var pair in row)
                                writer.WriteAttributeString(pair.Key, pair.Value);
                            writer.WriteEndElement();
                        }
                    }
                }
            });
        }

        public DataTable QueryData(string userIdentifier, string applicationName, string databaseName, string sqlCommand, int maxRecordCount, object[] sqlParameters, TimeSpan? commandTimeout)
        {
            Interlocked.Increment(ref selectDataCalls);
            // User, parameters, timeout and the row limit's meaning beyond truncation are not
            // used; only the database and the FROM clause choose the result.
            return ReadQueryData(databaseName, sqlCommand, maxRecordCount);
        }

        public DataSet QueryDataSet(string userIdentifier, string applicationName, ICollection<QueryDataParameter> parameters, string cancellationId)
        {
            Interlocked.Increment(ref selectDataCalls);
            var dataSet = new DataSet { Locale = CultureInfo.InvariantCulture };
            foreach (var query in parameters)
            {
                var table = ReadQueryData(query.DatabaseName, query.SqlCommand, query.MaxRecordCount);
                // Tables get positional names, Table0 for the first query, so the set never holds
                // two tables with the same name.
                table.TableName = "Table" + dataSet.Tables.Count;
                dataSet.Tables.Add(table);
            }
            return dataSet;
        }

        public Stream QueryDataStreamed(string userIdentifier, string applicationName, ICollection<QueryDataParameter> parameters, string cancellationId, DataAccessXmlVersion version)
        {
            Interlocked.Increment(ref selectDataCalls);
            // Checked before serializing, so this error is thrown directly instead of being
            // written into the stream. The call has already been counted at this point.
            if (parameters.Count != 1)
                throw new NotSupportedException(JaltaliaErrors.OnlyOneQueryParameterSupported);

            var query = parameters.First();
            return Serialize(version, cancellationId, writer =>
            {
                // Read inside the write step, so a failed read comes back as an error inside the
                // XML.
                var table = ReadQueryData(query.DatabaseName, query.SqlCommand, query.MaxRecordCount);
                writer.WriteStartElement(DataAccessContract.DataTableElementName);
                foreach (DataRow row in table.Rows)
                {
                    writer.WriteStartElement(DataAccessContract.DataRowElementName);
                    foreach (DataColumn column in table.Columns)
                    {
                        // Null cells are left out, so a missing attribute stands for null. Other
                        // values are formatted by ToXml, for example a byte array as Base64.
                        if (!row.IsNull(column))
                            writer.WriteAttributeString(column.ColumnName, ToXml(row[column]));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            });
        }

        public object QueryScalar(string userIdentifier, string applicationName, string databaseName, string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout, string cancellationId)
        {
            Interlocked.Increment(ref selectDataCalls);
            // Reads at most one row and returns its first column. An empty result, or one without
            // columns, throws; DBNull becomes null.
            var table = ReadQueryData(databaseName, sqlCommand, 1);
            if (table.Rows.Count == 0 || table.Columns.Count == 0)
                throw new InvalidOperationException(JaltaliaErrors.QueryScalareResultNotGiven);
            return table.Rows[0].IsNull(0) ? null! : table.Rows[0][0];
        }

        /// <summary>
        /// There is no SQL engine behind the mock, and no transfer to measure.
        /// </summary>
        public Stream QueryDummyData(string userIdentifier, string applicationName, int length) => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        public int ExecuteNonQuery(string userIdentifier, string applicationName, string databaseName, string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout, string cancellationId, bool skipTransaction = false)
            => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        public Dictionary<string, object> ExecuteProcedure(string userIdentifier, string applicationName, string databaseName, string procedureName, object[] procedureParameters, TimeSpan? commandTimeout, string cancellationId)
            => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        #endregion

        #region Update

        /// <summary>
        /// Applies the changes to the rows in memory, all or none, and releases the locks of the given session.
        /// </summary>
        public int UpdateData(string userIdentifier, string applicationName, ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks, string cancellationId)
        {
            Interlocked.Increment(ref updateDataCalls);
            int affected = 0;
            lock (syncRoot)
            {
                // Stored before the changes are applied, so even a failed call leaves its change
                // set here for inspection.
                LastChanges = changes;
                // Holds a copy of each table's rows, taken before the table's first change. The
                // row dictionaries are copied, not just the list, because Set changes rows in
                // place.
                var backup = new Dictionary<TableIdentifier, List<Dictionary<string, string>>>();
                try
                {
                    foreach (var database in changes)
                    {
                        foreach (var table in database.Tables)
                        {
                            var identifier = new TableIdentifier(database.DatabaseName, table.SchemaName, table.TableName);
                            var metaTable = ReadMetaTable(identifier);
                            var rows = GetRows(identifier);
                            // A table that appears again later in the change set keeps its first
                            // copy, which is its state before the whole call.
                            if (!backup.ContainsKey(identifier))
                                backup.Add(identifier, rows.Select(row => new Dictionary<string, string>(row, StringComparer.OrdinalIgnoreCase)).ToList());

                            foreach (var updateObject in table.Objects)
                            {
                                // Apply returns 1 per object, so the total is the number of update
                                // objects across all databases and tables.
                                affected += Apply(identifier, metaTable, rows, updateObject);
                            }
                        }
                    }
                }
                catch
                {
                    // On any failure, every table touched so far goes back to its copy. Objects
                    // that succeeded earlier in the call are therefore undone as well.
                    foreach (var pair in backup)
                        tables[pair.Key] = pair.Value;
                    // Rethrows the original exception with its stack trace.
                    throw;
                }
                LastAffectedRecords = affected;
            }

            // Locks are released only after a successful update; a failed update has already
            // thrown above and keeps its locks. The key list is passed to the lock manager as
            // null.
            if (!sessionIdForReleaseLocks.IsNullOrEmpty())
                LockManager.ReleaseLocks(applicationName, sessionIdForReleaseLocks, null!);
            return affected;
        }

        private static int Apply(TableIdentifier identifier, MetaTable metaTable, List<Dictionary<string, string>> rows, UpdateObject updateObject)
        {
            // Every column must exist in the metadata before anything changes, so an unknown
            // column fails even for a delete.
            foreach (var column in updateObject.Columns)
            {
                if (!metaTable.TryGetColumn(column.Name, out _))
                    throw new InvalidOperationException(JaltaliaErrors.MockMetaDataNotFound.FormatWith(identifier, column.Name));
            }

            // An insert needs no key. The row is added and then filled with every column, whether
            // marked changed or not.
            if (updateObject.UpdateKind == UpdateKind.Insert)
            {
                var newRow = NewRow();
                rows.Add(newRow);
                Set(newRow, updateObject);
                return 1;
            }

            // A delete on a table that supports pseudo delete is refused instead of removing the
            // row.
            if (updateObject.UpdateKind == UpdateKind.Delete && metaTable.IsPseudoDeleteSupported)
                throw new NotSupportedException(JaltaliaErrors.PseudoDeleteIsNotSupported);

            // The record is found by the columns marked for the WHERE clause. Without any such
            // column it cannot be named, and the call fails with a missing key.
            var where = updateObject.Columns.Where(column => column.UseInWhereClause).ToList();
            if (where.Count == 0)
                throw new MissingPrimaryKeyException(identifier.Identifier);

            // Each WHERE column is compared with the object's value from GetParameterValue with
            // true; Set uses false. A null value matches only rows that lack the column, since
            // IsEqual never matches null.
            var found = rows.Where(row => where.All(column =>
            {
                var value = ToXml(updateObject.GetParameterValue(column, true));
                return value == null ? Get(row, column.Name) == null : IsEqual(Get(row, column.Name), value);
            })).ToList();
            // Like the server, exactly one record must match the key (and the old values).
            if (found.Count != 1)
                throw new JaltaliaDbConcurrencyException(JaltaliaErrors.KeyNotFound.FormatWith(identifier), new UpdateRecordInformation(updateObject.Key, identifier, updateObject.UpdateKind));

            // A delete removes the matched row from the cached list. An update writes the changed
            // columns onto that row.
            if (updateObject.UpdateKind == UpdateKind.Delete)
                rows.Remove(found[0]);
            else
                Set(found[0], updateObject);
            return 1;
        }

        private static void Set(Dictionary<string, string> row, UpdateObject updateObject)
        {
            // An insert writes every column; an update writes only columns with ChangeValue set.
            foreach (var column in updateObject.Columns.Where(column => column.ChangeValue || updateObject.UpdateKind == UpdateKind.Insert))
            {
                var value = ToXml(updateObject.GetParameterValue(column, false));
                // A null value removes the column, so absence stays the only form of null that
                // queries and key matching see.
                if (value == null)
                    row.Remove(column.Name);
                else
                    row[column.Name] = value;
            }
        }

        #endregion

        #region Sequences

        /// <summary>
        /// The key is built from database, schema and sequence name. A sequence is created the
        /// first time its key is requested.
        /// </summary>
        private static SequenceMock GetSequence(string databaseName, string schemaName, string sequenceName)
            => sequences.GetOrAdd(DataAccessContract.BuildElementName(databaseName, schemaName, sequenceName), _ => new SequenceMock(1));

        public object GetSequenceValue(string userIdentifier, string applicationName, string databaseName, string schemaName, string sequenceName)
            => GetSequence(databaseName, schemaName, sequenceName).Increment(1);

        public IList<long> GetSequenceValues(string userIdentifier, string applicationName, string databaseName, string schemaName, string sequenceName, int count)
        {
            // Increment(count) reserves a block at once, and its result is used as the block's
            // last value. With count 3 and a result of 10, the list is 8, 9, 10; a count of 0
            // gives an empty list.
            var last = GetSequence(databaseName, schemaName, sequenceName).Increment(count);
            return Enumerable.Range(1, count).Select(index => last - count + index).ToList();
        }

        #endregion

        #region Metadata

        /// <summary>
        /// forceFreshTable makes no difference, because every call reads a new MetaTable from its
        /// resource.
        /// </summary>
        public MetaTable GetMetaTable(string userIdentifier, string applicationName, string databaseName, string schemaName, string tableName, bool forceFreshTable)
            => ReadMetaTable(new TableIdentifier(databaseName, schemaName, tableName));

        /// <summary>
        /// One entry per distinct database name among the MetaTable resources, each reported on
        /// this machine.
        /// </summary>
        public IList<DatabaseDetails> GetDatabases(string userIdentifier, string applicationName)
            => MetaTableIdentifiers.Select(identifier => identifier.DatabaseName).Distinct()
                .Select(name => new DatabaseDetails(name, false, false, DatabaseType.SqlServer, Environment.MachineName, name)).ToList();

        /// <summary>
        /// Sequence schemas come from the keys of sequences used since the last Reset, split on
        /// dots with the first part compared to the database. All other schema kinds come from the
        /// MetaTable resources.
        /// </summary>
        public IList<string> GetSchemaNames(string userIdentifier, string applicationName, string databaseName, SchemaKind schemaKind, bool forceFreshData)
            => schemaKind == SchemaKind.Sequence
                ? sequences.Keys.Select(name => name.Split('.')).Where(parts => parts[0] == databaseName).Select(parts => parts[1]).Distinct().ToList()
                : MetaTableIdentifiers.Where(identifier => identifier.DatabaseName == databaseName).Select(identifier => identifier.SchemaName).Distinct().ToList();

        public IList<string> GetTableNames(string userIdentifier, string applicationName, string databaseName, string schemaName, bool forceFreshData)
            => MetaTableIdentifiers.Where(identifier => identifier.DatabaseName == databaseName && identifier.SchemaName == schemaName).Select(identifier => identifier.TableName).ToList();

        /// <summary>
        /// Only sequences that have been drawn from since the last Reset are listed.
        /// </summary>
        public IList<string> GetSequenceNames(string userIdentifier, string applicationName, string databaseName, string schemaName, bool forceFreshData)
            => sequences.Keys.Select(name => name.Split('.')).Where(parts => parts[0] == databaseName && parts[1] == schemaName).Select(parts => parts[2]).ToList();

        /// <summary>
        /// Takes the time from the environment's clock, since no database is involved.
        /// </summary>
        public DateTime GetDbNow(string userIdentifier, string applicationName, string databaseName) => EnvironmentHelper.Now;

        public SystemKind GetSystemKind(string userIdentifier, string applicationName) => SystemKind.Test;

        public string GetDatabaseServerName(string userIdentifier, string applicationName, string databaseName) => Environment.MachineName;

        #endregion

        #region Locks

        /// <summary>
        /// All lock calls go to the shared LockManager; only acquiring passes the user identifier
        /// on.
        /// </summary>
        public ICollection<LockInfo> TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, ICollection<LockKey> keys)
            => LockManager.TryAcquireLocks(userIdentifier, applicationName, sessionId, lockTimeout, keys);

        public void ReleaseLocks(string userIdentifier, string applicationName, string sessionId, ICollection<LockKey> keys)
            => LockManager.ReleaseLocks(applicationName, sessionId, keys);

        public ICollection<LockInfo> ListLocks(string userIdentifier, string applicationName, ListLocksRequest request)
            => LockManager.ListLocks(request);

        public int RefreshLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout)
            => LockManager.RefreshLocks(applicationName, sessionId, lockTimeout);

        #endregion

        #region Archive

        /// <summary>
        /// Archive calls need ArchivingResourceBase; without it they are not supported. The archive
        /// name and a dot follow the prefix.
        /// </summary>
        private static string ArchivePrefix(string archiveName)
            => (ArchivingResourceBase ?? throw new NotSupportedException(JaltaliaErrors.NotSupported)) + archiveName + ".";

        /// <summary>
        /// Folders of a file path are parts of the resource name: "a/b.pdf" is the resource "{Archive}.a.b.pdf".
        /// </summary>
        private static string ToResourcePath(string? path) => (path ?? string.Empty).Replace('\\', '.').Replace('/', '.').Trim('.');

        /// <summary>
        /// Returns <see langword="null"/> for a file that is not in the archive.
        /// </summary>
        public ArchiveFileInfo ArchiveGetFileInfo(string userIdentifier, string applicationName, string archiveName, string filePath)
            => ArchiveListFiles(userIdentifier, applicationName, archiveName, filePath, null!, true).FirstOrDefault(info => info.FilePath == ToResourcePath(filePath))!;

        /// <summary>
        /// Reads the file from the MetaTable assembly, under the prefix, the archive name and the
        /// dotted path.
        /// </summary>
        public Stream ArchiveDownloadStream(string userIdentifier, string applicationName, string archiveName, string filePath)
            => Check(MetaTableResourceAssembly).CreateResourceStream(ArchivePrefix(archiveName) + ToResourcePath(filePath)).Stream;

        public IEnumerable<ArchiveFileInfo> ArchiveListFiles(string userIdentifier, string applicationName, string archiveName, string path, string fileMask, bool recursive)
        {
            var assembly = Check(MetaTableResourceAssembly);
            var prefix = ArchivePrefix(archiveName);
            var folder = ToResourcePath(path);
            // A mask such as "*.pdf" becomes the case-insensitive pattern ^.*\.pdf$. It is matched
            // against the whole dotted path after the archive prefix, folders included.
            var mask = fileMask.IsNullOrEmpty() ? null : new Regex("^" + Regex.Escape(fileMask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            // The folder filter keeps the folder itself and anything below it: folder "a" keeps
            // "a.b.pdf" but not "ab.pdf". An empty folder keeps every file of the archive.
            return assembly.GetManifestResourceNames()
                .Where(name => name.StartsWith(prefix, StringComparison.Ordinal))
                .Select(name => name.Substring(prefix.Length))
                .Where(file => (folder.Length == 0 || file == folder || file.StartsWith(folder + ".", StringComparison.Ordinal)) && (mask == null || mask.IsMatch(file)))
                .Select(file =>
                {
                    // Each listed resource is opened only to read its length, then disposed.
                    using var stream = assembly.GetManifestResourceStream(prefix + file);
                    return new ArchiveFileInfo { ArchiveName = archiveName, FilePath = file, FileSize = stream.Length };
                })
                .ToList();
        }

        /// <summary>
        /// The archive of the mock consists of read-only resources.
        /// </summary>
        public void ArchiveUploadStream(UploadArchiveFileRequest request) => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        public void ArchiveDeleteFile(string userIdentifier, string applicationName, string archiveName, string filePath) => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        #endregion

        #region Other

        /// <summary>
        /// The mock has no deployment files, so it returns an empty list instead of throwing.
        /// </summary>
        public IList<JaltaliaDeploymentFileInfo> GetDependentFiles(string userIdentifier, string applicationName) => new List<JaltaliaDeploymentFileInfo>();

        public Stream DownloadFile(string userIdentifier, string applicationName, JaltaliaDeploymentFileInfo fileInfo, StreamOptions options) => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        public bool IsLogonValid(IsLogonValidRequest request) => throw new NotSupportedException(JaltaliaErrors.NotSupported);

        /// <summary>
        /// Every call of the mock runs synchronously, so there is nothing to cancel.
        /// </summary>
        public void Cancel(string userIdentifier, string applicationName, string cancellationId)
        {
        }

        #endregion
    }
}
