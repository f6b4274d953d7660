/*
 * Runs update scripts against an Oracle server, connecting with the given credential and
 * generating commands through OracleParser. The server name is also passed as the database name,
 * so it becomes the database part of each table identifier.
 */
using System;
using System.Net;

using Oracle.ManagedDataAccess.Client;

using Jaltalia.Diagnostics;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server.Deployment
{
    internal sealed class OracleUpdateExecutor : UpdateExecutorBase, IUpdateScriptExecutor
    {
        public OracleUpdateExecutor(string serverName, NetworkCredential credential, Action<string> scriptExecuting)
            : base(OracleClientFactory.Instance, serverName, BuildConnectionString(serverName, credential), new OracleParser(), scriptExecuting)
        {
        }

        /// <summary>
        /// Sets only data source, user ID and password; every other setting keeps the provider
        /// default.
        /// </summary>
        private static string BuildConnectionString(string serverName, NetworkCredential credential)
        {
            OracleConnectionStringBuilder? builder = (OracleConnectionStringBuilder)OracleClientFactory.Instance.CreateConnectionStringBuilder();

            builder.DataSource = serverName;
            builder.UserID = credential.UserName;
            builder.Password = credential.Password;
            return builder.ConnectionString;
        }
    }
}
