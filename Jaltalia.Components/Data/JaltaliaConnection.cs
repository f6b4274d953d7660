/*
 * Forwards database queries, commands, metadata lookups, archive file operations and logon checks
 * from the client to a remote server manager over WCF. Each public operation opens a method
 * logger, builds a request that carries the user principal, the application name and this
 * connection's cancellation id, and sends it through one of the overridden Invoke or InvokeOnce
 * methods. Those overrides set the static IsAvailable flag from whether a communication error
 * occurred. Static members delegate to one shared default instance, and process-wide caches hold
 * the database list and system kind until they are cleared. Initialize sets up the server manager
 * factory from the configured endpoints and can register a periodic connection check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using Jaltalia.Configuration;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Internal;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.Messaging.Internal;
using Jaltalia.Security;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Data;

/// <summary>
///  Usage:
///  using(JaltaliaConnection connection = new JaltaliaConnection("DatabaseName"))&#10;
///  {
///    connection.QueryData...
///    connection.ExecuteNonQuery...
///    connection.BulkImport...
///    connection.UpdateData...
///  }
/// </summary>
/// <remarks>
///  New instances of <see cref="JaltaliaConnection" /> will be routed to the configured DataAccessServers
///  as a new session everytime, therefore the caller has no affect on created tempoary tables, execution scope or transactions (see <see cref="JaltaliaTransaction" />)."/>
/// </remarks>
[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
public sealed partial class JaltaliaConnection : WcfConnectionBase<IJaltaliaServerManager>, ICancelableDataAccess, IPersistenceDataAccess, IJaltaliaArchiving, IJaltaliaAuthentication
{
#pragma warning disable SA1011
    /// <summary>
    /// Shared instance bound to an empty database name, built by the static field initializer;
    /// every static member of this class routes its remote call through it.
    /// </summary>
    private static readonly JaltaliaConnection defaultInstance = new JaltaliaConnection();
    /// <summary>
    /// The same object as defaultInstance, typed as the interface so static wrappers reach the
    /// explicit interface implementations; static initializers run in textual order, so this is
    /// never null.
    /// </summary>
    private static readonly ICancelableDataAccess notCancelable = defaultInstance;
    private static readonly JaltaliaLog staticLogger = new JaltaliaLog(typeof(JaltaliaConnection));
    [SuppressMessage("Style", "KR1017:JaltaliaLog fields should be static and readonly.")]
    private readonly JaltaliaLog instanceLogger;

    /// <summary>
    /// Id sent with every cancellable request from this instance and by Cancel, so the server can
    /// relate a cancel request to the calls that carried the same id.
    /// </summary>
    private readonly string cancellationId;
    private readonly CancellationToken cancellationToken;
    private static readonly TimeSpan checkDasConnectionInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// Thread-static with no initializer, so each thread starts with null and the
    /// QueryObjectsTracer property creates that thread's own tracer on first use.
    /// </summary>
    [ThreadStatic]
    private static QueryObjectsTracer queryObjectsTracer;

    /// <summary>
    /// Process-wide cache filled lazily by the Databases property and reset to null by
    /// CleanupDatabases.
    /// </summary>
    private static IList<DatabaseDetails> databases;
    /// <summary>
    /// Process-wide cache for SystemKind; null means the server has not yet been asked
    /// successfully.
    /// </summary>
    private static SystemKind? systemKind;
    /// <summary>
    /// Passed to each instance request; the bootstrap calls for system kind and databases and
    /// QueryDummyData pass null instead.
    /// </summary>
    private readonly WcfSessionToken wcfSessionToken;
    private readonly string applicationName;

    /// <summary>
    ///  Gets or sets if the <see cref="ICancelableDataAccess.QueryData(int, bool, string, object[])" /> methods
    ///  will use the Constraints of the query and fallback to None if not set.
    /// </summary>
    public static bool ApplyConstraintsDefaultValue
    {
        get; set;
    } = true;

    /// <summary>
    /// Evaluated on every access, so a null applicationName field always falls back to the current
    /// EnvironmentHelper.ApplicationName value.
    /// </summary>
    private string ApplicationName => applicationName ?? EnvironmentHelper.ApplicationName;

    /// <summary>
    ///  Gets the Name of the Database configured to this Connection.
    /// </summary>
    public string DatabaseName
    {
        get;
    }

    /// <summary>
    ///  Gets a value indicating if the targeted DataAccessPooling is available.
    /// </summary>
    public static bool IsAvailable
    {
        // Starts as true, so the pool is reported available before any call has been made; only
        // the Invoke and InvokeOnce overrides below change it.
        get; private set;
    } = true;

    /// <summary>
    /// Read from PermissionContext on each request rather than cached, so every call sends the
    /// identity current at the moment of that call.
    /// </summary>
    private static string UserPrincipalNameWithHost => PermissionContext.UserPrincipalNameWithHost;

    /// <summary>
    /// Lazy creation per thread, because a [ThreadStatic] field cannot rely on an initializer for
    /// threads other than the first.
    /// </summary>
    private static QueryObjectsTracer QueryObjectsTracer => queryObjectsTracer
      ??= new QueryObjectsTracer();

    /// <summary>
    ///  Gets the IP of the Endpoint that communicates with the DataAccessPooling.
    /// </summary>
    public static string ServerIp => defaultInstance.EndpointIp;

    /// <summary>
    ///  Returns the address of the (first) DataAccessServer which is communicating with the DataAccessPooling.
    /// </summary>
    public static string EndpointAddress => defaultInstance.EndpointAddressCore;

    /// <summary>
    ///  Gets the computer name of the connected Database (SQL-Server).
    /// </summary>
    public string DatabaseServerName
    {
        get
        {
            // The logger is disposed when the getter returns, after the remote call has completed
            // or thrown.
            using var logger = GetInstanceLogger(ConnectionMethod.GetDatabaseServerName);
            return Invoke((server, info) => server.GetDatabaseServerName(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked), logger, wcfSessionToken);
        }
    }

    /// <summary>
    ///  Gets the names of all defined databases.
    /// </summary>
    public static IList<string> DatabaseNames => Databases.Select(database => database.Name).ToList();

    /// <summary>
    ///  Gets the preview <see cref="SystemKind" />.
    /// </summary>
    /// <value>
    ///  The system kind.
    /// </value>
    public static SystemKind SystemKind
    {
        get
        {
            // In design mode the getter returns Demo without contacting the server and without
            // filling the cache.
            if (EnvironmentHelper.IsDesignMode)
            {
                return SystemKind.Demo;
            }

            // The cache is only written after GetSystemKindCore returns, so a failed call leaves
            // it empty and the next read asks the server again.
            if (!systemKind.HasValue)
            {
                using var logger = GetStaticLogger(ConnectionMethod.GetSystemKind);
                systemKind = GetSystemKindCore(logger);
            }

            return systemKind!.Value;
        }
    }

    /// <summary>
    /// Uses the default instance and no session token, and sends EnvironmentHelper.ApplicationName
    /// directly because no instance application name applies here.
    /// </summary>
    private static SystemKind GetSystemKindCore(IMethodLogger logger)
      => defaultInstance.Invoke((server, info) => server.GetSystemKind(UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName), logger, null);

    #region QueryScalar
    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Naming", "CA1713:Events should not have 'Before' or 'After' prefix")]
    public static event EventHandler<QueryDataEventArgs> BeforeQueryData;

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Naming", "CA1713:Events should not have 'Before' or 'After' prefix")]
    public static event EventHandler<QueryDataEventArgs> AfterQueryData;

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Naming", "CA1713:Events should not have 'Before' or 'After' prefix")]
    public static event EventHandler<QueryObjectsEventArgs> BeforeQueryObjects;

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Naming", "CA1713:Events should not have 'Before' or 'After' prefix")]
    public static event EventHandler<QueryObjectsEventArgs> AfterQueryObjects;

    /// <summary>
    /// Runs the scalar query, then converts the returned object to T after the logger has been
    /// disposed, so conversion errors are raised outside the logged remote call.
    /// </summary>
    private T QueryScalarCore<T>(string database, string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
    {
        object result;

        using (var logger = GetInstanceLogger(ConnectionMethod.QueryScalar, sqlCommand, sqlParameters))
        {
            result = Invoke((server, info) => server.QueryScalar(UserPrincipalNameWithHost, ApplicationName, database, sqlCommand, sqlParameters, commandTimeout, cancellationId), logger, wcfSessionToken);
        }

        // Conversion order: null becomes default(T), a value already of type T is returned
        // unchanged, and anything else goes through the byte-array case or Convert.ChangeType.
        switch (result)
        {
            // null?
            case null:
                // returns default(T) like null
                return default;

            // For a nullable T such as int?, a boxed int matches here directly.
            case T r:
                return r;

            // defensive workaround for unsigned BIGINT / UInt64
            default:
                // Handles an unsigned 64-bit value delivered as exactly eight bytes when T is
                // long; any other length falls through to Convert.ChangeType.
                if (typeof(T) == typeof(long) && result is byte[] longArray && longArray.Length == 8)
                {
                    // The bytes are reversed before BitConverter reads them, so the array is read
                    // most-significant byte first on a little-endian machine: {0,0,0,0,0,0,0,5}
                    // becomes 5. The ulong-to-long cast wraps values above long.MaxValue to
                    // negative in C#'s default unchecked context.
                    return (T)(object)(long)BitConverter.ToUInt64(longArray.Reverse().ToArray(), 0);
                }

                // Unwraps Nullable<T> because Convert.ChangeType cannot target a nullable type;
                // for T = int? and a boxed long 7 it converts to int 7, which then unboxes into
                // int?.
                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)Convert.ChangeType(result, type, CultureInfo.InvariantCulture);
        }
    }
    #endregion

    #region ExecuteProcedure
    /// <summary>
    /// Sent through InvokeOnce, whereas ExecuteProcedureWithRetry sends the same request through
    /// Invoke.
    /// </summary>
    private Dictionary<string, object> ExecuteProcedureCore(string procedureName, object[] procedureParameters = null, TimeSpan? commandTimeout = null)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.ExecuteProcedure, procedureName, procedureParameters);
        return InvokeOnce(server => server.ExecuteProcedure(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked, procedureName, procedureParameters, commandTimeout, cancellationId), logger, wcfSessionToken);
    }
    #endregion

    #region ExecuteNonQuery
    /// <summary>
    /// Takes the database name explicitly so the overload at 510 can target a database other than
    /// this connection's; also sent through InvokeOnce, unlike ExecuteNonQueryWithRetry.
    /// </summary>
    private int ExecuteNonQueryCore(string databaseName, string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout, bool skipTransaction)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.ExecuteNonQuery, sqlCommand, sqlParameters);
        return InvokeOnce(server => server.ExecuteNonQuery(UserPrincipalNameWithHost, ApplicationName, databaseName, sqlCommand, sqlParameters, commandTimeout, cancellationId, skipTransaction), logger, wcfSessionToken);
    }
    #endregion

    #region QueryDataStreamed
    /// <summary>
    /// The returned stream is disposed as soon as readerCallback returns, so the callback must
    /// finish reading inside the call and must not keep the stream.
    /// </summary>
    private void QueryDataStreamedCore(IJaltaliaServerManager server, Action<Stream> readerCallback, QueryDataParameter[] queries)
    {
        using var stream = server.QueryDataStreamed(UserPrincipalNameWithHost, ApplicationName, queries, cancellationId, DataAccessXmlVersion.Default);
        readerCallback(stream);
    }

    /// <summary>
    /// Unlike the callback overload, nothing here disposes the stream; the caller of the public
    /// Stream-returning method owns it.
    /// </summary>
    private Stream QueryDataStreamedCore(IJaltaliaServerManager server, QueryDataParameter[] queries)
    {
        return server.QueryDataStreamed(UserPrincipalNameWithHost, ApplicationName, queries, cancellationId, DataAccessXmlVersion.Default);
    }

    /// <remarks>
    ///  Do not dispose or read the specified <see cref="Stream" /> manually!
    /// </remarks>
    /// <inheritdoc cref="ICancelableDataAccess.QueryDataStreamed" />
    public static void QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries)
      => notCancelable.QueryDataStreamed(readerCallback, queries);

    /// <summary>
    /// Builds the event arguments from the first query only; an empty array gives FirstOrDefault's
    /// null, and a null array throws before any event is raised.
    /// </summary>
    void ICancelableDataAccess.QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries)
    {
        var eventArgs = new QueryDataEventArgs(queries.FirstOrDefault());
        // Raised before the request, and its pairing event is raised in the finally block so
        // subscribers see AfterQueryData even when the call throws.
        BeforeQueryData?.Invoke(this, eventArgs);

        try
        {
            using var logger = GetStaticLogger(ConnectionMethod.QueryDataStreamed, queries);
            // Uses the Action-based Invoke overload, whose override below sets IsAvailable the
            // same way the result-returning overloads do.
            Invoke(server => QueryDataStreamedCore(server, readerCallback, queries), logger, wcfSessionToken);
        }
        finally
        {
            AfterQueryData?.Invoke(this, eventArgs);
        }
    }

    /// <inheritdoc cref="ICancelableDataAccess.QueryDataStreamed(QueryDataParameter[])" />
    public static Stream QueryDataStreamed(params QueryDataParameter[] queries) => notCancelable.QueryDataStreamed(queries);

    /// <summary>
    /// Returns the open server stream to the caller; the logger is disposed on return, before the
    /// caller reads the stream.
    /// </summary>
    Stream ICancelableDataAccess.QueryDataStreamed(params QueryDataParameter[] queries)
    {
        using var logger = GetStaticLogger(ConnectionMethod.QueryDataStreamed, queries);
        return Invoke((server, info) => QueryDataStreamedCore(server, queries), logger, wcfSessionToken);
    }
    #endregion QueryDataStreamed

    #region QueryData
    /// <inheritdoc />
    public DataTable QueryData(int maxRecordCount, bool applyConstraints, string sqlCommand, params object[] sqlParameters)
    {
        // Null command timeout, so the default timeout applies; this chains into the
        // parameter-building overload at 279.
        return QueryData(maxRecordCount, applyConstraints, null, sqlCommand, sqlParameters);
    }

    /// <inheritdoc />
    public DataTable QueryData(int maxRecordCount, DataTableConstraints constraints, string sqlCommand, params object[] sqlParameters)
    {
        return QueryData(maxRecordCount, constraints, null, sqlCommand, sqlParameters);
    }

    /// <inheritdoc />
    public DataTable QueryData(int maxRecordCount, bool applyConstraints, TimeSpan? commandTimeout, string sqlCommand, params object[] sqlParameters)
    {
        // Sets ApplyConstraints as a flag; the sibling overload sets Constraints instead, and each
        // leaves the other property unset.
        var parameter = new QueryDataParameter
        {
            ApplyConstraints = applyConstraints,
            CommandTimeout = commandTimeout,
            DatabaseName = DatabaseNameChecked,
            MaxRecordCount = maxRecordCount,
            Parameters = sqlParameters,
            SqlCommand = sqlCommand
        };

        // Cast to the interface so the explicit single-query implementation runs, which wraps the
        // parameter into a one-query DataSet request.
        return ((ICancelableDataAccess)this).QueryData(parameter);
    }

    /// <inheritdoc />
    public DataTable QueryData(int maxRecordCount, DataTableConstraints constraints, TimeSpan? commandTimeout, string sqlCommand, params object[] sqlParameters)
    {
        var parameter = new QueryDataParameter
        {
            Constraints = constraints,
            CommandTimeout = commandTimeout,
            DatabaseName = DatabaseNameChecked,
            MaxRecordCount = maxRecordCount,
            Parameters = sqlParameters,
            SqlCommand = sqlCommand
        };

        return ((ICancelableDataAccess)this).QueryData(parameter);
    }

    /// <inheritdoc />
    public DataTable QueryData(int maxRecordCount, string sqlCommand, params object[] sqlParameters)
    {
        // Reads the static ApplyConstraintsDefaultValue on every call, so changing it affects all
        // connections in the process.
        return QueryData(maxRecordCount, ApplyConstraintsDefaultValue, null, sqlCommand, sqlParameters);
    }

    /// <summary />
    public static DataTable QueryData(QueryDataParameter query) => notCancelable.QueryData(query);

    DataTable ICancelableDataAccess.QueryData(QueryDataParameter query)
    {
        // A single query yields a DataSet with one table, so Tables[0] is that query's result.
        return ((ICancelableDataAccess)this).QueryDataSet(query).Tables[0];
    }

    /// <summary>
    ///  Executes DataQueries (in a batch-style) and packs each query into its own <see cref="DataTable" />.
    /// </summary>
    /// <param name="queries">The query parameters to send to the Server</param>
    /// <returns>
    ///  A <see cref="DataSet" /> containing for each QueryDataParameter an own <see cref="DataTable" /> object.
    /// </returns>
    /// <remarks>Use <see cref="JaltaliaConnection" /> instead of <see cref="JaltaliaTransaction" />
    /// because execution scope is not supported by this method. </remarks>
    public static DataSet QueryDataSet(params QueryDataParameter[] queries) => notCancelable.QueryDataSet(queries);

    DataSet ICancelableDataAccess.QueryDataSet(params QueryDataParameter[] queries)
    {
        using var logger = GetStaticLogger(ConnectionMethod.QueryDataSet, queries);
        // Each QueryDataParameter carries its own database name, so this call sends no database of
        // its own and the default instance can serve it.
        return Invoke((server, info) => server.QueryDataSet(UserPrincipalNameWithHost, ApplicationName, queries, cancellationId),
                      logger,
                      wcfSessionToken);
    }

    /// <inheritdoc />
    public DataTable QueryData(string sqlCommand, params object[] sqlParameters)
    {
        // int.MaxValue as maxRecordCount means the row count is effectively unlimited.
        return QueryData(int.MaxValue, ApplyConstraintsDefaultValue, null, sqlCommand, sqlParameters);
    }
    #endregion

    #region QueryScalar
    /// <inheritdoc />
    public T QueryScalar<T>(string sqlCommand, params object[] sqlParameters)
    {
        // Binds to this connection's database, unlike the IPersistenceDataAccess overload, which
        // takes the database from its caller.
        return QueryScalarCore<T>(DatabaseNameChecked, sqlCommand, sqlParameters, null);
    }

    /// <inheritdoc />
    public T QueryScalar<T>(TimeSpan commandTimeout, string sqlCommand, params object[] sqlParameters)
    {
        return QueryScalarCore<T>(DatabaseNameChecked, sqlCommand, sqlParameters, commandTimeout);
    }
    #endregion

    #region ExecuteProcedure
    /// <inheritdoc />
    public Dictionary<string, object> ExecuteProcedure(string procedureName, params object[] procedureParameters)
    {
        return ExecuteProcedureCore(procedureName, procedureParameters);
    }

    /// <inheritdoc />
    public Dictionary<string, object> ExecuteProcedure(TimeSpan commandTimeout, string procedureName, params object[] procedureParameters)
    {
        return ExecuteProcedureCore(procedureName, procedureParameters, commandTimeout);
    }

    /// <inheritdoc />
    public Dictionary<string, object> ExecuteProcedureWithRetry(string procedureName, object[] procedureParameters = null, TimeSpan? commandTimeout = null)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.ExecuteProcedure, procedureName, procedureParameters);
        // Same request as ExecuteProcedure, but sent through Invoke instead of InvokeOnce.
        return Invoke((server, info) => server.ExecuteProcedure(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked, procedureName, procedureParameters, commandTimeout, cancellationId), logger, wcfSessionToken);
    }
    #endregion

    #region GetSequenceValue
    /// <inheritdoc />
    public T GetSequenceValue<T>(string schemaName, string sequenceName)
    {
        // Delegates to the IPersistenceDataAccess overload that takes the database name
        // explicitly, passing this connection's database.
        var result = ((IPersistenceDataAccess)this).GetSequenceValue(DatabaseNameChecked, schemaName, sequenceName);
        // A value already boxed as T is returned unchanged; otherwise it is converted with the
        // invariant culture, so a long 42 requested as int becomes 42.
        if (result is T value)
        {
            return value;
        }

        return (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
    }
    #endregion

    #region GetSequenceValues
    /// <inheritdoc />
    public IList<long> GetSequenceValues(string schemaName, string sequenceName, int count)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetSequenceValue, DatabaseName, schemaName, sequenceName);
        // Sends the plain DatabaseName property, and the server returns count values as one list.
        return Invoke((server, info) => server.GetSequenceValues(UserPrincipalNameWithHost, ApplicationName, DatabaseName, schemaName, sequenceName, count), logger, wcfSessionToken);
    }
    #endregion

    #region DateTime
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "es passiert ein Remote-Aufruf, was die Implementierung als Methode rechtfertigt")]
    /// <inheritdoc />
    public DateTime GetDbNow()
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetDbNow);
        return Invoke((server, info) => server.GetDbNow(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked), logger, wcfSessionToken);
    }
    #endregion

    #region QueryDummyData
    /// <inheritdoc />
    public DataTable QueryDummyData(int length, bool fillResult)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetDbNow);
        // Passes a null session token, as the static bootstrap calls do.
        return Invoke((server, info) => QueryDummyDataCore(server, length, fillResult), logger, null);
    }
    #endregion

    #region GetDatabases

    /// <summary>
    ///  Gets a dictionary containing all defined databases.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static IList<DatabaseDetails> Databases => LazyInitializer.EnsureInitialized(ref databases, GetDatabasesCore);

    /// <summary>
    ///  Sets the databases to UnInitialized state and refreshs them on the next action.
    /// </summary>
    public static void CleanupDatabases()
    {
        // Clears the configuration element cache first; setting the field to null then makes the
        // next Databases read fetch a fresh list from the server.
        DatabaseConfigurationElementCollection.Cleanup();
        databases = null;
    }

    private static IList<DatabaseDetails> GetDatabasesCore()
    {
        using var logger = GetStaticLogger(ConnectionMethod.GetDatabases);
        // Uses the default instance with no session token, so the list is independent of any
        // instance's database or application name.
        return defaultInstance.Invoke((server, info) => server.GetDatabases(UserPrincipalNameWithHost, EnvironmentHelper.ApplicationName), logger, null);
    }
    #endregion

    #region GetSchemaNames
    /// <summary>
    ///  Returns a list of schemas in the specified database.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IList<string> GetSchemaNames(SchemaKind schemaKind)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetSchemaNames, schemaKind);
        return Invoke((server, info) => server.GetSchemaNames(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked, schemaKind, false), logger, wcfSessionToken);
    }
    #endregion

    #region GetTableNames
    /// <summary>
    ///  Returns a list of viewable tables in the specified database.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IList<string> GetTableNames(string schemaName)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetTableNames, schemaName);
        return Invoke((server, info) => server.GetTableNames(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked, schemaName, false), logger, wcfSessionToken);
    }
    #endregion

    #region GetSequenceNames
    /// <summary>
    ///  Returns a list of sequences in the specified database.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public IList<string> GetSequenceNames(string schemaName)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetSequenceNames, schemaName);
        return Invoke((server, info) => server.GetSequenceNames(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked, schemaName, false), logger, wcfSessionToken);
    }
    #endregion

    #region GetMetaTable
    /// <summary>
    ///  Retrieves all informations required to work with this table on client side.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public MetaTable GetMetaTable(string schemaName, string tableName, bool forceFreshTable = false)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetMetaTable, schemaName, tableName, forceFreshTable);
        // forceFreshTable is passed through to the server unchanged; the plain DatabaseName
        // property is sent.
        return Invoke((server, info) => server.GetMetaTable(UserPrincipalNameWithHost, ApplicationName, DatabaseName, schemaName, tableName, forceFreshTable), logger, wcfSessionToken);
    }
    #endregion

    #region ExecuteNonQuery

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ExecuteNonQuery(string sqlCommand, params object[] sqlParameters)
    {
        // Binds to this connection's database and never skips the transaction.
        return ExecuteNonQueryCore(DatabaseNameChecked, sqlCommand, sqlParameters, null, false);
    }

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ExecuteNonQuery(string databaseName, string sqlCommand, object[] sqlParameters, bool skipTransaction = false)
        => ExecuteNonQueryCore(databaseName, sqlCommand, sqlParameters, null, skipTransaction);

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ExecuteNonQuery(TimeSpan commandTimeout, string sqlCommand, params object[] sqlParameters)
    {
        return ExecuteNonQueryCore(DatabaseNameChecked, sqlCommand, sqlParameters, commandTimeout, false);
    }

    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public int ExecuteNonQueryWithRetry(string sqlCommand, object[] sqlParameters = null, TimeSpan? commandTimeout = null, bool skipTransaction = false)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.ExecuteNonQuery, sqlCommand, sqlParameters);
        // Same request as ExecuteNonQuery, but sent through Invoke instead of InvokeOnce.
        return Invoke((server, info) => server.ExecuteNonQuery(UserPrincipalNameWithHost, ApplicationName, DatabaseNameChecked, sqlCommand, sqlParameters, commandTimeout, cancellationId, skipTransaction), logger, wcfSessionToken);
    }
    #endregion

    #region UpdateData
    /// <summary />
    /// <inheritdoc cref="ICancelableDataAccess.UpdateData" />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static int UpdateData(DataTable table, TimeSpan? commandTimeout = null)
      => notCancelable.UpdateData(table, commandTimeout);

    int ICancelableDataAccess.UpdateData(DataTable table, TimeSpan? commandTimeout)
    {
        // Checked before the row scan because table.Rows would otherwise throw a
        // NullReferenceException.
        if (table == null)
        {
            throw new ArgumentNullException(nameof(table));
        }

        bool hasChanges = false;
        // Cheap pre-check: the scan stops at the first row that is not Unchanged, so Added,
        // Modified and Deleted rows all count as changes.
        for (int i = 0; i < table.Rows.Count; i++)
        {
            if (table.Rows[i].RowState != DataRowState.Unchanged)
            {
                hasChanges = true;
                break;
            }
        }

        if (!hasChanges)
        {
            // Returns without calling AcceptChanges, since no row is pending.
            return 0;
        }

        // DataTableHelper.GetChanges can report no changes even when row states differ; the table
        // is then accepted so those rows are marked Unchanged.
        var changes = DataTableHelper.GetChanges(table, false);
        if (!changes.HasChanges)
        {
            table.AcceptChanges();
            return 0;
        }

        changes.CommandTimeout = commandTimeout;
        int result;
        using (var logger = GetStaticLogger(ConnectionMethod.UpdateData, changes))
        {
            // Sent as a one-element batch with no lock session id, through InvokeOnce.
            result = InvokeOnce(server => server.UpdateData(UserPrincipalNameWithHost, ApplicationName, new[] { changes }, null, cancellationId), logger, wcfSessionToken);
        }

        // Reached only after the server call succeeds; if it throws, the table keeps its pending
        // row states so the caller can retry.
        table.AcceptChanges();
        return result;
    }

    /// <summary>
    /// Exposes the same static, lazily loaded list through the interface.
    /// </summary>
    IList<DatabaseDetails> IPersistenceDataAccess.Databases => Databases;

    void IPersistenceDataAccess.QueryObjects(Action<XmlReader> objectDeserializationCallback, Action<MetaTable> metadataCallback, ICollection<QueryObjectsParameter> parameters)
    {
        if (objectDeserializationCallback == null)
        {
            throw new ArgumentNullException(nameof(objectDeserializationCallback));
        }

        if (metadataCallback == null)
        {
            throw new ArgumentNullException(nameof(metadataCallback));
        }

        // The thread's tracer is started before the Before event and ended in the finally block,
        // so every BeginTrace is paired with an EndTrace even when the query fails.
        QueryObjectsTracer.BeginTrace(parameters);
        // Only the first parameter reaches event subscribers; an empty collection gives null
        // arguments.
        var eventArgs = new QueryObjectsEventArgs(parameters.FirstOrDefault());
        BeforeQueryObjects?.Invoke(this, eventArgs);

        try
        {
            using var logger = GetInstanceLogger(ConnectionMethod.QueryObjects, parameters);
            Invoke(server => QueryObjectsCore(server, objectDeserializationCallback, metadataCallback, parameters), logger, wcfSessionToken);
        }
        finally
        {
            AfterQueryObjects?.Invoke(this, eventArgs);
            QueryObjectsTracer.EndTrace();
        }
    }

    int IPersistenceDataAccess.UpdateData(ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.UpdateData, changes, sessionIdForReleaseLocks);
        // The caller supplies the full batch and the lock session id; sent through InvokeOnce.
        return InvokeOnce(server => server.UpdateData(UserPrincipalNameWithHost, ApplicationName, changes, sessionIdForReleaseLocks, cancellationId), logger, wcfSessionToken);
    }

    /// <summary>
    /// Forwards to the cancellable implementation so events and logging are shared.
    /// </summary>
    void IPersistenceDataAccess.QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries)
      => ((ICancelableDataAccess)this).QueryDataStreamed(readerCallback, queries);

    T IPersistenceDataAccess.QueryScalar<T>(string database, string sqlCommand, object[] sqlParameters)
    {
        // Uses the caller's database rather than this connection's and applies no command timeout.
        return QueryScalarCore<T>(database, sqlCommand, sqlParameters, null);
    }
    #endregion

    #region JaltaliaArchiving

    ArchiveFileInfo IJaltaliaArchiving.GetFileInfo(string archiveName, string filePath)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetFileInfo, archiveName, filePath);
        return Invoke((server, info) => server.ArchiveGetFileInfo(UserPrincipalNameWithHost, ApplicationName, archiveName, filePath), logger, wcfSessionToken);
    }

    bool IJaltaliaArchiving.FileExists(string archiveName, string filePath)
    {
        // A null info from the server is treated as the file not existing.
        return ((IJaltaliaArchiving)this).GetFileInfo(archiveName, filePath) != null;
    }

    void IJaltaliaArchiving.PutStream(string archiveName, string filePath, Stream stream, bool compressed)
    {
        // The wrapper produces compressed bytes while reading from the caller's stream, with a
        // 65536-byte buffer, and it is what gets uploaded; the caller's stream is not disposed
        // here.
        if (compressed)
        {
            stream = new Io.Compression.Streams.DeflaterInputStream(stream, 65536);
        }

        UploadArchiveFileRequest request = new UploadArchiveFileRequest
        {
            ApplicationName = ApplicationName,
            ArchiveName = archiveName,
            Content = stream,
            FilePath = filePath,
            UserIdentifier = UserPrincipalNameWithHost
        };

        // The whole request object, content included, is passed to the logger.
        using var logger = GetInstanceLogger(ConnectionMethod.PutStream, request);
        Invoke(server => server.ArchiveUploadStream(request), logger, wcfSessionToken);
    }

    void IJaltaliaArchiving.PutFile(string archiveName, string archiveFilePath, string localFilePath, bool compressed)
    {
        // Shows a wait cursor until the method returns; disposal restores it after the upload.
        using var wait = WaitCursorOperation.Create(null);

        // File.OpenRead throws if the local file is missing, before any request is sent.
        using (var fileStream = File.OpenRead(localFilePath))
        {
            ((IJaltaliaArchiving)this).PutStream(archiveName, archiveFilePath, fileStream, compressed);
        }
    }

    Stream IJaltaliaArchiving.GetStream(string archiveName, string filePath, bool compressed)
    {
        Stream stream;
        using (var logger = GetInstanceLogger(ConnectionMethod.GetStream, archiveName, filePath, compressed))
        {
            // The logger is disposed once the stream has been obtained, not when reading ends.
            stream = Invoke((server, info) => server.ArchiveDownloadStream(UserPrincipalNameWithHost, ApplicationName, archiveName, filePath), logger, wcfSessionToken);
        }

        if (compressed)
        {
            // Decompresses only when the flag is set here, so a file must be read with the same
            // compressed flag it was written with.
            stream = new DeflateStream(stream, CompressionMode.Decompress);
        }

        return stream;
    }

    void IJaltaliaArchiving.GetFile(string archiveName, string archiveFilePath, string localFilePath, bool compressed)
    {
        using var wait = WaitCursorOperation.Create(null);

        // File.Create overwrites an existing local file; the data stream is disposed before the
        // file stream because using declarations dispose in reverse order.
        using var fileStream = File.Create(localFilePath);
        using var dataStream = ((IJaltaliaArchiving)this).GetStream(archiveName, archiveFilePath, compressed);
        fileStream.Write(dataStream);
    }

    byte[] IJaltaliaArchiving.GetBytes(string archiveName, string filePath, bool compressed)
    {
        // The whole file is held in memory, and the download stream is disposed when the method
        // returns.
        using var dataStream = ((IJaltaliaArchiving)this).GetStream(archiveName, filePath, compressed);
        return dataStream.ToArray();
    }

    void IJaltaliaArchiving.DeleteFile(string archiveName, string filePath)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.DeleteFile, archiveName, filePath);
        Invoke(server => server.ArchiveDeleteFile(UserPrincipalNameWithHost, ApplicationName, archiveName, filePath), logger, wcfSessionToken);
    }

    ICollection<ArchiveFileInfo> IJaltaliaArchiving.ListFiles(string archiveName, string path, string fileMask, bool recursive)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.ListFiles, archiveName, path, fileMask, recursive);
        // The explicit type argument picks the result-returning Invoke; ToCollection then avoids a
        // copy when the server already returned a collection.
        return ToCollection(Invoke<IEnumerable<ArchiveFileInfo>>((server, info) => server.ArchiveListFiles(UserPrincipalNameWithHost, ApplicationName, archiveName, path, fileMask, recursive), logger, wcfSessionToken));
    }

    /// <summary>
    /// Returns the same instance if it already implements ICollection&lt;T&gt;; otherwise it
    /// materialises a List, and a null sequence makes ToList throw ArgumentNullException.
    /// </summary>
    private static ICollection<T> ToCollection<T>(IEnumerable<T> items)
      => items as ICollection<T> ?? items.ToList();

    bool IJaltaliaAuthentication.IsLogonValid(string domain, string userName, string password)
    {
        // Domain, user name and password travel inside the request together with the caller's
        // identity and application name.
        IsLogonValidRequest request = new IsLogonValidRequest
        {
            ApplicationName = ApplicationName,
            UserIdentifier = UserPrincipalNameWithHost,
            Domain = domain,
            UserName = userName,
            Password = password
        };

        using var logger = GetInstanceLogger(ConnectionMethod.IsLogonValid, request);
        return Invoke((server, info) => server.IsLogonValid(request), logger, wcfSessionToken);
    }
    #endregion

    /// <inheritdoc />
    public ICancelableDataAccess WithCancellation(CancellationToken token)
    {
        // An already cancelled token throws OperationCanceledException before the None check runs.
        token.ThrowIfCancellationRequested();

        // CancellationToken.None equals default(CancellationToken), which can never be cancelled,
        // so it is rejected as out of range.
        if (token == CancellationToken.None)
        {
            throw new ArgumentOutOfRangeException(nameof(token));
        }

        // The new connection keeps this database name and the raw applicationName field, so a null
        // field keeps falling back to the environment name.
        return new JaltaliaConnection(DatabaseName, applicationName, token);
    }

    /// <summary>
    /// The cast holds because WithCancellation always returns a JaltaliaConnection, which
    /// implements both interfaces.
    /// </summary>
    IPersistenceDataAccess IPersistenceDataAccess.WithCancellation(CancellationToken token) => (IPersistenceDataAccess)WithCancellation(token);

    /// <summary>
    /// Sends this instance's cancellationId, the same id every request from this instance carries.
    /// </summary>
    private void Cancel()
    {
        using var logger = GetInstanceLogger(ConnectionMethod.Cancel);
        Invoke(server => server.Cancel(UserPrincipalNameWithHost, ApplicationName, cancellationId), logger, wcfSessionToken);
    }
#pragma warning restore

    /// <summary>
    /// Periodic probe: GetSystemKindCore goes through the default instance's Invoke, so its result
    /// sets IsAvailable; the returned kind is discarded and not cached.
    /// </summary>
    private static void CheckDasConnection()
    {
        try
        {
            // Communication and web errors are swallowed because the Invoke override has already
            // set IsAvailable to false; any other exception propagates.
            GetSystemKindCore(FallbackLogger);
        }
        catch (Exception ex) when (ex is CommunicationException || ex is WebException)
        {
        }
    }

    /// <summary>
    /// Each override forwards to the base call and sets IsAvailable to true only after success;
    /// CommunicationException or WebException sets it to false and is rethrown, while other
    /// exceptions leave the flag unchanged.
    /// </summary>
    internal override void Invoke(Action<IJaltaliaServerManager> callback, IMethodLogger methodLogger, WcfSessionToken sessionToken)
    {
        try
        {
            base.Invoke(callback, methodLogger, sessionToken);
            IsAvailable = true;
        }
        catch (Exception ex) when (ex is CommunicationException || ex is WebException)
        {
            IsAvailable = false;
            throw;
        }
    }

    /// <summary>
    /// Same availability rule as the Action overload, for calls that return a result and may carry
    /// execution info.
    /// </summary>
    internal override TResult Invoke<TResult>(Func<IJaltaliaServerManager, RequestExecutionInfo, TResult> callback, IMethodLogger methodLogger, WcfSessionToken sessionToken, RequestExecutionInfo executionInfo = null)
    {
        try
        {
            var result = base.Invoke(callback, methodLogger, sessionToken, executionInfo);
            IsAvailable = true;

            return result;
        }
        catch (Exception ex) when (ex is CommunicationException || ex is WebException)
        {
            IsAvailable = false;
            throw;
        }
    }

    /// <summary>
    /// Same availability rule for calls sent through InvokeOnce.
    /// </summary>
    internal override TResult InvokeOnce<TResult>(Func<IJaltaliaServerManager, TResult> callback, IMethodLogger methodLogger, WcfSessionToken sessionToken)
    {
        try
        {
            var result = base.InvokeOnce(callback, methodLogger, sessionToken);
            IsAvailable = true;

            return result;
        }
        catch (Exception ex) when (ex is CommunicationException || ex is WebException)
        {
            IsAvailable = false;
            throw;
        }
    }

    #region static ctor
    /// <summary>
    ///  Gets a value indicating whether the DataAccessPooling is initialized.
    /// </summary>
    public static bool IsInitialized => WcfManager<IJaltaliaServerManager>.DefaultInstance.IsInitialized;

    /// <summary>
    ///  Initializes the DataAccessPooling.
    /// </summary>
    public static void Initialize() => Initialize(true);

    /// <summary>
    ///  Initializes the DataAccessPooling.
    /// </summary>
    /// <param name="checkDasConnection">If true then checks the connection to the DataAccessPooling regularly.</param>
    public static void Initialize(bool checkDasConnection)
    {
        // Endpoints come from the client configuration section; the overload below does the actual
        // work.
        var endpoints = JaltaliaClientConfigurationSection.Settings.DataAccessServerEndpoints;
        Initialize(endpoints, checkDasConnection);
    }

    /// <summary>
    ///  Initializes the DataAccessPooling.
    /// </summary>
    /// <param name="checkDasConnection">If true then checks the connection to the DataAccessPooling regularly.</param>
    [CLSCompliant(false)]
    public static void Initialize(IEnumerable<IWcfEndpoint<System.ServiceModel.Channels.Binding, System.ServiceModel.EndpointAddress>> endpoints, bool checkDasConnection)
    {
        // The factory is initialised with the endpoints even when the periodic check is not
        // requested.
        JaltaliaServerManagerFactory.Initialize(endpoints);

        // With an empty endpoint list no check is registered; otherwise CheckDasConnection is
        // subscribed at the 60-second interval defined at 55.
        if (checkDasConnection && endpoints.Any())
        {
            PoolBoy.Subscribe(CheckDasConnection, checkDasConnectionInterval);
        }
    }
    #endregion

    #region ctor

    /// <summary>
    ///  Raw instantiation should only be used by the Initializer method and for tests.
    /// </summary>
    public JaltaliaConnection()
      : this(string.Empty)
    {
    }

    /// <summary>
    ///  Initializes a new instance of the <see cref= "JaltaliaConnection" /> class bound to the specified Database.
    /// </summary>
    /// <param name="databaseName">
    ///  Name of the database; if null or empty the default database as specified in the config file is used.
    /// </param>
    public JaltaliaConnection(string databaseName)
      : this(databaseName, null, CancellationToken.None)
    {
    }

    /// <summary>
    ///  Initializes a new instance of the <see cref= "JaltaliaConnection" /> class bound to the specified Database.
    /// </summary>
    /// <param name="databaseName">
    ///  Name of the database; if null or empty the default database as specified in the config file is used.
    /// </param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public JaltaliaConnection(string databaseName, string applicationName)
      : this(databaseName, applicationName, CancellationToken.None)
    {
    }
    #endregion

    #region logger

    /// <summary>
    /// Instance logger for operations tied to this connection; the parameters are passed along for
    /// the log entry.
    /// </summary>
    private IMethodLogger GetInstanceLogger(ConnectionMethod method, params object[] parameters)
      => MethodLogger.Get(method, instanceLogger, parameters);

    /// <summary>
    /// Static logger for operations that run through the shared instance or are independent of a
    /// connection.
    /// </summary>
    private static IMethodLogger GetStaticLogger(ConnectionMethod method, params object[] parameters)
      => MethodLogger.Get(method, staticLogger, parameters);

    #endregion

}
