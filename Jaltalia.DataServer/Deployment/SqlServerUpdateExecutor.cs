/*
 * Runs update scripts against a SQL Server database, connecting with the given credential and
 * generating commands through SqlServerParser. Here the database name, not the server name,
 * becomes the database part of each table identifier.
 */
using System;
using System.Net;
using System.Data.SqlClient;

using Jaltalia.Diagnostics;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server.Deployment
{
    internal sealed class SqlServerUpdateExecutor : UpdateExecutorBase, IUpdateScriptExecutor
    {
        public SqlServerUpdateExecutor(string serverName, string databaseName, NetworkCredential credential, Action<string> scriptExecuting)
            : base(SqlClientFactory.Instance, databaseName, BuildConnectionString(serverName, databaseName, credential), new SqlServerParser(), scriptExecuting)
        {
        }

        /// <summary>
        /// The database name is set as the initial catalog, so commands run in that database
        /// without qualifying it.
        /// </summary>
        private static string BuildConnectionString(string serverName, string databaseName, NetworkCredential credential)
        {
            SqlConnectionStringBuilder? builder = (SqlConnectionStringBuilder)SqlClientFactory.Instance.CreateConnectionStringBuilder();

            builder.DataSource = serverName;
            builder.InitialCatalog = databaseName;
            builder.UserID = credential.UserName;
            builder.Password = credential.Password;
            return builder.ConnectionString;
        }
    }
}
