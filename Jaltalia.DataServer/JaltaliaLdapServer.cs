/*
 * Exposes an LDAP directory through the data-server interface, and only reading is implemented.
 * Connect binds a DirectoryEntry to the configured data source and falls back to the failover
 * partner only when the first server is not reachable, then keeps the bound path as the root for
 * later searches. QueryData reads named parameters packed into the command text, builds a
 * DirectorySearcher under that root and turns each search result into a row of a DataTable. Column
 * types come from a fixed map or from the first result. The one connection field is reused and its
 * Path is rewritten by every search, so Connect must run before QueryData. Transactions are a
 * shared do-nothing object, and most other members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Globalization;
using System.Linq;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Mocks;
using Jaltalia.Diagnostics;
using Jaltalia.Locking;
using Jaltalia.ServiceModel;
using LdapSearchResultCollection = System.DirectoryServices.SearchResultCollection;

namespace Jaltalia.Data.Server
{
    [ DatabaseType(DatabaseType.Ldap) ]
    public sealed partial class JaltaliaLdapServer : IJaltaliaDbServer
    {
        /// <summary>
        /// Joins the values of a multi-valued attribute that is read as a string, so values A and B
        /// become "A;B".
        /// </summary>
        private const string propertySeparator = ";";
        /// <summary>
        /// One static instance is handed out by every BeginTransaction call on every server object,
        /// because the directory has nothing to commit or roll back.
        /// </summary>
        private static readonly LdapTransaction fakeTransaction = new LdapTransaction();
        /// <summary>
        /// Attributes whose column type is fixed whatever the first search result holds. objectGUID
        /// is read as raw bytes and turned into a Guid in AppendEntry.
        /// </summary>
        private static readonly IDictionary<string, Type> dataTypes = new Dictionary<string, Type>
        {
            { "objectGUID", typeof(Guid) },
            { "objectSid", typeof(byte[]) },
            { "thumbnailPhoto", typeof(byte[]) },
            { "whenChanged", typeof(DateTime) },
            { "whenCreated", typeof(DateTime) },
        };
        
        /// <summary>
        /// Set by ConnectCore and reset to null when binding fails or on Dispose; CreateSearcher
        /// changes its Path before each search.
        /// </summary>
        private DirectoryEntry connection;

        /// <summary>
        /// A server object counts as reusable only while it still has a bound directory entry.
        /// </summary>
        public bool CanBePooled
        {
            get
            {
                return connection != null && connection.NativeObject != null;
            }
        }

        public string DatabaseName { get; private set; }

        public string DatabaseServerName { get; private set; }

        public DateTime DbNow
        {
            // Time comes from the local environment helper, not from the directory server.
            get { return EnvironmentHelper.Now; }
        }

        public int SessionId
        {
            // The session is identified by this object's hash code, so it is tied to the object
            // and not to any directory session.
            get { return GetHashCode(); }
        }

        public void Connect(DatabaseConfigurationElement dbConfig, ApplicationConfigurationElement appConfig)
        {
            JaltaliaAssert.IsNotNull(dbConfig, "dbConfig");
            JaltaliaAssert.IsNotNull(appConfig, "appConfig");

            DatabaseName = dbConfig.Name;

            // The LDAP settings are carried in SQL Server connection-string syntax: Data Source
            // holds the primary path and Failover Partner holds the backup path.
            var dbConfigStr = new System.Data.SqlClient.SqlConnectionStringBuilder(dbConfig.ConnectionString);

            if (dbConfigStr.FailoverPartner.IsNullOrEmpty())
            {
                // no failover partner configured
                ConnectCore(dbConfigStr.DataSource, appConfig, true);
            }
            else
            {
                // try to connect to the data source, if the server is not operational try connecting to the failover partner
                if (!ConnectCore(dbConfigStr.DataSource, appConfig, false))
                {
                    // The second attempt passes throwErrors as true, so a failure here reaches the
                    // caller.
                    ConnectCore(dbConfigStr.FailoverPartner, appConfig, true);
                }
            }

            // Records the path that actually bound, primary or failover, as the root that
            // CompleteLdapPath adds to every query path.
            DatabaseServerName = connection.Path;
        }

        private bool ConnectCore(string path, ApplicationConfigurationElement appConfig, bool throwErrors)
        {
            string user = appConfig.DbUserId;
            string password = appConfig.DbPassword;

            // Building a DirectoryEntry does not contact the server; the bind happens when
            // NativeObject is read below, and that read throws COMException on failure.
            connection = new DirectoryEntry(path, user, password, AuthenticationTypes.Secure | AuthenticationTypes.Encryption);

            try
            {
                return connection.NativeObject != null;
            }
            catch (System.Runtime.InteropServices.COMException unableToOpen)
            {
                // The failed entry is released and cleared before rethrowing, so no half-open
                // connection is left behind.
                connection.Dispose();
                connection = null;

                // Any error code other than the one named below is rethrown even when throwErrors
                // is false, so bad credentials do not fall through to the failover server.
                if (unableToOpen.ErrorCode != unchecked((int)0x8007203A))
                {
                    // only "the server is not operational" allows trying another server
                    throw;
                }

                if (throwErrors)
                {
                    throw;
                }

                return false;
            }
        }

        public DataTable QueryData(QueryDataParameter query)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            if (query.SqlCommand.IsNullOrEmpty())
            {
                throw new ArgumentNullException("SqlCommand");
            }

            if (query.Parameters.IsNullOrEmpty())
            {
                throw new ArgumentNullException("Parameters");
            }

            IDictionary<string, string> parameters = new Dictionary<string, string>();

            // Each line of the command text names the parameter at the same position in
            // Parameters. With "Path\r\nFilter" the split gives "Path" and "\nFilter", and Trim
            // plus upper-casing turns these into PATH and FILTER.
            string[] parameterDefinitions = query.SqlCommand.Split(new[] { '\r' });

            if (parameterDefinitions.Length != query.Parameters.Length)
            {
                // The number of names and the number of values must match, because they are paired
                // only by position.
                throw new InvalidOperationException(ServerErrors.IncorrectParameterCount.FormatWith(query.Parameters.Length, parameterDefinitions.Length));
            }

            int i = 0;

            foreach (var parameterDefinition in parameterDefinitions)
            {
                // Dictionary.Add throws if the same name appears twice, for example "path" and
                // "PATH". Values are turned into strings with the invariant culture.
                parameters.Add(parameterDefinition.Trim().ToUpperInvariant(), Convert.ToString(query.Parameters[i++], CultureInfo.InvariantCulture));
            }

            // Names other than OUTPUTFIELDS, PATH, FILTER and SCOPE are accepted but ignored, and
            // a missing name reads as an empty string.
            string outputFields = GetParameter(parameters, "OUTPUTFIELDS");

            // fieldNames may be null here; CreateSearcher fills it in through the ref parameter
            // before the table is built.
            string[] fieldNames = outputFields.IsNullOrEmpty() ? null : outputFields.Split(new[] { ',' });

            string ldapPath = GetParameter(parameters, "PATH");
            string filter = GetParameter(parameters, "FILTER");
            string scope = GetParameter(parameters, "SCOPE");

            DataTable table = null;

            // A null record limit becomes int.MaxValue, which CreateSearcher passes on as the size
            // limit.
            int maxRecordCount = query.MaxRecordCount ?? int.MaxValue;

            using (var searcher = CreateSearcher(ldapPath, filter, ref fieldNames, scope, maxRecordCount))
            using (LdapSearchResultCollection searchResults = searcher.FindAll())
            {
                foreach (SearchResult searchResult in searchResults.OfType<SearchResult>())
                {
                    // Columns are built from the first result alone, so its attribute types decide
                    // the column types for every later row.
                    if (table == null)
                    {
                        // create a table
                        table = CreateDataTable(fieldNames, searchResult);
                    }

                    AppendEntry(searchResult, table);
                }

                // When nothing matches, an empty table is returned; its columns are typed from the
                // fixed map and otherwise as string.
                return table ?? CreateDataTable(fieldNames, null);
            }
        }

        private static string GetParameter(IDictionary<string, string> parameters, string parameterName)
        {
            string parameterValue;

            return parameters.TryGetValue(parameterName, out parameterValue) ? parameterValue : string.Empty;
        }

        private static void AppendEntry(SearchResult entry, DataTable table)
        {
            DataRow row = table.NewRow();

            // An attribute missing from an entry leaves its cell at DBNull.
            foreach (DataColumn column in table.Columns.OfType<DataColumn>())
            {
                if (column.DataType == typeof(DateTime))
                {
                    object val = GetProperty(entry, column.ColumnName);
                    if (val != null)
                    {
                        // Only the first value of a multi-valued DateTime attribute is kept.
                        row[column] = Convert.ToDateTime(val, CultureInfo.InvariantCulture);
                    }
                }
                else if (column.DataType == typeof(byte[]))
                {
                    byte[] val = (byte[])GetProperty(entry, column.ColumnName);
                    if (val != null)
                    {
                        row[column] = val;
                    }
                }
                else if (column.DataType == typeof(Guid))
                {
                    byte[] val = (byte[])GetProperty(entry, column.ColumnName);
                    if (val != null)
                    {
                        // The first value's bytes become the Guid; the Guid constructor throws
                        // unless there are exactly 16 bytes.
                        row[column] = new Guid(val);
                    }
                }
                else
                {
                    string propertyValue = string.Empty;

                    // String columns keep every value of the attribute joined by
                    // propertySeparator, not only the first one.
                    foreach (object newPropertyVal in entry.Properties[column.ColumnName].OfType<object>())
                    {
                        if (propertyValue.Length == 0)
                        {
                            propertyValue += Convert.ToString(newPropertyVal, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            propertyValue += propertySeparator + Convert.ToString(newPropertyVal, CultureInfo.InvariantCulture);
                        }
                    }

                    if (propertyValue.Length > 0)
                    {
                        row[column] = propertyValue;
                    }
                }
            }

            table.Rows.Add(row);
        }

        private static DataTable CreateDataTable(IEnumerable<string> fieldNames, SearchResult searchResult)
        {
            var table = new DataTable("t") { Locale = CultureInfo.InvariantCulture };

            foreach (string name in fieldNames)
            {
                table.Columns.Add(CreateDataColumn(name, searchResult));
            }

            return table;
        }

        private static object GetProperty(SearchResult searchResult, string name)
        {
            if (searchResult == null)
            {
                return null;
            }

            // Returns only the first value of the attribute, or null when the attribute is absent
            // or has no values.
            return searchResult.Properties[name].OfType<object>().FirstOrDefault();
        }

        private static DataColumn CreateDataColumn(string fieldName, SearchResult searchResult)
        {
            // The static map wins over a type seen in the result; otherwise only DateTime and byte[]
            // seen in the first entry are kept, and every other attribute is read as a string.
            Type type;

            if (!dataTypes.TryGetValue(fieldName, out type))
            {
                // A null result or an absent attribute leaves type null, and the check below then
                // falls back to string.
                type = GetProperty(searchResult, fieldName)?.GetType();

                if (type != typeof(DateTime) && type != typeof(byte[]))
                {
                    type = typeof(string);
                }
            }

            return new DataColumn(fieldName, type);
        }

        private string CompleteLdapPath(string ldapPath)
        {
            if (ldapPath.IsNullOrEmpty())
            {
                ldapPath = DatabaseServerName;
            }
            else if (DatabaseServerName[DatabaseServerName.Length - 1] == '/')
            {
                ldapPath = DatabaseServerName + ldapPath;
            }
            else
            {
                ldapPath = DatabaseServerName + "/" + ldapPath;
            }

            return ldapPath;
        }

        private DirectorySearcher CreateSearcher(string ldapPath, string filter, ref string[] outputFields, string scope, int sizeLimit)
        {
            // The shared connection now points at the search base, and DatabaseServerName keeps
            // the root for the next query.
            connection.Path = CompleteLdapPath(ldapPath);

            if (outputFields.IsNullOrEmpty())
            {
                // Without requested fields only cn is loaded, and the caller's array is replaced
                // so the table gets a single cn column.
                outputFields = new string[] { "cn" };
            }

            if (scope.IsNullOrEmpty())
            {
                scope = "Subtree";
            }

            DirectorySearcher searcher = new DirectorySearcher(connection);

            try
            {
                searcher.Filter = filter;
                searcher.PageSize = 1000;  // paging required above 1000 items, this seems to be a DC setting
                // A limit of zero or less becomes 0, the DirectorySearcher value for no
                // client-side limit.
                searcher.SizeLimit = sizeLimit <= 0 ? 0 : sizeLimit;

                if (string.Compare(scope, "Subtree", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    searcher.SearchScope = SearchScope.Subtree;
                }
                else if (string.Compare(scope, "OneLevel", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    searcher.SearchScope = SearchScope.OneLevel;
                }
                else
                {
                    // Any scope other than Subtree or OneLevel, compared without case, searches
                    // only the base object.
                    searcher.SearchScope = SearchScope.Base;
                }

                for (int i = 0; i < outputFields.Length; i++)
                {
                    searcher.PropertiesToLoad.Add(outputFields[i]);
                }

                return searcher;
            }
            catch
            {
                // The searcher is disposed only when setup fails; on success the caller owns it
                // and disposes it with a using block.
                searcher.Dispose();
                throw;
            }
        }

        public IDbTransaction BeginTransaction()
        {
            return fakeTransaction;
        }
        
        /// <summary>
        /// Nothing to clear, because BeginTransaction hands out the shared static transaction.
        /// </summary>
        public void ClearTransaction()
        {
            // do nothing special
        }
        
        /// <summary>
        /// From here, every data-changing, schema, sequence, cancel and locking member throws
        /// NotSupportedException.
        /// </summary>
        public int ExecuteNonQuery(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
        {
            throw new NotSupportedException();
        }
        
        public Dictionary<string, object> ExecuteProcedure(string procedureName, object[] procedureParameters, TimeSpan? commandTimeout)
        {
            throw new NotSupportedException();
        }

        public MetaTable GetMetaTable(string schemaName, string tableName)
        {
            throw new NotSupportedException();
        }
        
        public IList<string> GetSchemaNames(SchemaKind schemaKind)
        {
            throw new NotSupportedException();
        }
        
        public IList<string> GetSequenceNames(string schemaName)
        {
            throw new NotSupportedException();
        }
        
        public object GetSequenceValue(string schemaName, string sequenceName)
        {
            throw new NotSupportedException();
        }
        
        public IList<long> GetSequenceValues(string schemaName, string sequenceName, int count)
        {
            throw new NotSupportedException();
        }
        
        public IList<string> GetTableNames(string schemaName)
        {
            throw new NotSupportedException();
        }
        
        public int QueryObjects(QueryObjectsParameter query, System.Xml.XmlWriter writer)
        {
            throw new NotSupportedException();
        }
        
        public object QueryScalar(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
        {
            throw new NotSupportedException();
        }
        
        public int UpdateData(UpdateDatabase changes, string userIdentifier, bool useTransaction)
        {
            throw new NotSupportedException();
        }
        
        public void Cancel()
        {
            throw new NotSupportedException();
        }

        public bool TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, string databaseName, ICollection<LockKey> keys, ref ICollection<LockInfo> failedLocks)
        {
            throw new NotSupportedException();
        }
        
        public void ReleaseLocks(string sessionId, string databaseName, ICollection<LockKey> keys)
        {
            throw new NotSupportedException();
        }
        
        public void ListLocks(ListLocksRequest request, ICollection<LockInfo> lockInfos)
        {
            throw new NotSupportedException();
        }
        
        public int RefreshLocks(string sessionId, TimeSpan lockTimeout)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            // The null-conditional call and the reset to null let Dispose run more than once, and
            // CanBePooled then returns false.
            connection?.Dispose();
            connection = null;
        }
    }
}
