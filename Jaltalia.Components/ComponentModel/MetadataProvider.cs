/*
 * Fetches database, schema, table, sequence and column metadata from one or more remote
 * server-manager endpoints over WCF. Proxies come from the factory set by Initialize or, if none
 * was set when the first proxy is needed, from DefaultFactory, which opens one channel per
 * configured development server URL and keeps a ChannelFactory per URL. Most queries use only the
 * first proxy, while GetMetaTable asks every proxy and keeps the last answer. Each request goes
 * through Call, which closes or aborts the channel afterwards, and carries UserIdentifier and
 * AppName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jaltalia.Data.Interfaces;
using Jaltalia.Collections;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.ServiceModel;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;

namespace Jaltalia.ComponentModel;

public class MetadataProvider
{
    private sealed class DefaultFactory : IJaltaliaServerManagerFactory
    {
        public IEnumerable<IJaltaliaServerManager> CreateJaltaliaServerManagers()
        {
            // Select is lazy, so a caller taking only the first element creates just one channel;
            // each enumeration creates fresh channels from the cached factories.
            return DataAccessContract.DevDataAccessServerUrls.Select(uri => wcfFactories.GetValue(uri, CreateFactory).CreateChannel());
        }

        private readonly ICacheDictionary<Uri, ChannelFactory<IJaltaliaServerManager>> wcfFactories = new CacheDictionary<Uri, ChannelFactory<IJaltaliaServerManager>>();

        private ChannelFactory<IJaltaliaServerManager> CreateFactory(Uri uri)
        {
            var endpointAddress = new EndpointAddress(uri);
            // Streamed transfer with MaxReceivedMessageSize at int.MaxValue lets large replies
            // through without buffering the whole message; the client sends no transport
            // credential, and the service certificate's revocation status is not checked.
            var binding = new NetTcpBinding(DataAccessContract.DevDataAccessServerSecurityMode)
            {
                TransferMode = TransferMode.Streamed,
                MaxReceivedMessageSize = int.MaxValue,
                Security =
                {
                    Transport =
                    {
                        ClientCredentialType = TcpClientCredentialType.None
                    }
                }
            };
            var newFactory = new ChannelFactory<IJaltaliaServerManager>(binding, endpointAddress);
            newFactory.Credentials.ServiceCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
            return newFactory;
        }
    }

    private static IJaltaliaServerManagerFactory factory;

    /// <summary>
    /// Replaces the static factory for every instance; it applies to proxies created afterwards and
    /// overrides a DefaultFactory installed earlier.
    /// </summary>
    public static void Initialize(IJaltaliaServerManagerFactory factory)
    {
        MetadataProvider.factory = factory ?? throw new ArgumentNullException(nameof(factory));
    }

    protected const string AppName = "devenv.exe";

    protected IJaltaliaServerManager CreateProxy()
    {
        // First throws InvalidOperationException when the factory yields no proxies.
        return CreateProxies().First();
    }

    protected virtual IEnumerable<IJaltaliaServerManager> CreateProxies()
    {
        // Installs DefaultFactory the first time proxies are needed without Initialize having run,
        // and keeps it for later calls.
        if (factory == null) factory = new DefaultFactory();
        return factory.CreateJaltaliaServerManagers();
    }

    /// <summary>
    /// Makes one call on the proxy and then closes its channel, so no connection is left open; a
    /// faulted channel cannot be closed and is aborted.
    /// </summary>
    protected static T Call<T>(IJaltaliaServerManager proxy, Func<IJaltaliaServerManager, T> call)
    {
        try
        {
            return call(proxy);
        }
        finally
        {
            Close(proxy);
        }
    }

    protected static void Close(IJaltaliaServerManager proxy)
    {
        if (proxy is ICommunicationObject channel)
        {
            if (channel.State == CommunicationState.Faulted)
                channel.Abort();
            else
                channel.Close();
        }
    }

    /// <summary>
    /// Caller identity sent with every request, e.g. "u@corp" on machine PC01 gives "u@corp@PC01".
    /// </summary>
    protected static string UserIdentifier { get { return EnvironmentHelper.UserPrincipalName + "@" + Environment.MachineName; } }

    public IList<string> GetDatabaseNames()
    {
        // Makes a full GetDatabases round trip and keeps only the names.
        return GetDatabases().Select(db => db.Name).ToList();
    }

    public IList<DatabaseDetails> GetDatabases()
    {
        return Call(CreateProxy(), proxy => proxy.GetDatabases(UserIdentifier, AppName));
    }

    public IList<string> GetSchemaNames(string? databaseName)
    {
        return Call(CreateProxy(), proxy => proxy.GetSchemaNames(UserIdentifier, AppName, databaseName, SchemaKind.Table, true));
    }

    public IList<string> GetSequenceSchemaNames(string? databaseName)
    {
        return Call(CreateProxy(), proxy => proxy.GetSchemaNames(UserIdentifier, AppName, databaseName, SchemaKind.Sequence, true));
    }

    public IList<string> GetTableNames(string? databaseName, string? schemaName)
    {
        return Call(CreateProxy(), proxy => proxy.GetTableNames(UserIdentifier, AppName, databaseName, schemaName, true));
    }

    public IList<string> GetSequenceNames(string? databaseName, string? schemaName)
    {
        return Call(CreateProxy(), proxy => proxy.GetSequenceNames(UserIdentifier, AppName, databaseName, schemaName, true));
    }

    public MetaTable GetMetaTable(string? databaseName, string schemaName, string tableName, Func<MetaTable, MetaTable>? reviseMetaTable)
    {
        // Each proxy is queried in turn and closed by Call, and the answer from the last one is
        // kept; an empty proxy sequence makes Last throw.
        var kommerceMetaTable = CreateProxies().Select(proxy => Call(proxy, server => server.GetMetaTable(UserIdentifier, AppName, databaseName, schemaName, tableName, true))).Last();
        // A null reviser, or one returning null, leaves the server's table as the result.
        var revisedMetaTable = reviseMetaTable?.Invoke(kommerceMetaTable);
        if (revisedMetaTable == null)
            revisedMetaTable = kommerceMetaTable;
        return revisedMetaTable;
    }

    public int UpdateMetaTableCache(string? databaseName, string schemaName, string tableName)
    {
        // PL/SQL block that deletes the cached column rows for one owner and table and reloads
        // them from the view.
        const string sql = @"begin
  delete IT.TABLE_COLS where OWNER = :OWNER and TABLE_NAME = :TABLE_NAME;
  insert into IT.TABLE_COLS
  select C.OWNER,
         C.TABLE_NAME,
         C.COLUMN_NAME,
         C.DATA_TYPE,
         to_lob(C.DATA_DEFAULT) as DATA_DEFAULT,
         C.DATA_LENGTH,
         C.NULLABLE,
         C.KEY_INDEX,
         C.DATA_SCALE,
         C.QUOTED_TYPE,
         C.COLUMN_ID,
         C.CALCULATED
  from IT.V_TABLE_COLS C where OWNER = :OWNER and TABLE_NAME = :TABLE_NAME;
end;";
        // schemaName and tableName are passed in the order the :OWNER and :TABLE_NAME placeholders
        // first appear; the result is whatever ExecuteNonQuery reports.
        return Call(CreateProxy(), proxy => proxy.ExecuteNonQuery(UserIdentifier, AppName, databaseName, sql, new[] { schemaName, tableName }, null, null));
    }

    /// <summary>
    /// Shared instance for internal callers; it uses the same static factory as any other instance.
    /// </summary>
    internal static MetadataProvider Instance { get; } = new MetadataProvider();
}
