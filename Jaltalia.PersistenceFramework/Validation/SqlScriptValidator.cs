/*
 * Immutable settings for validating SQL scripts. Each database carries its name, database type,
 * options and optional lists of excluded schemas, tenant id columns and partitioned tables. The
 * parameters group these databases by name together with a domain name and a default root
 * directory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data.SqlClient;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Validation
{
	public sealed class SqlScriptValidationDatabase
	{
		public string Name { get; }
		public DatabaseType DatabaseType { get; }
		public SqlScriptValidationDatabaseOptions Options { get; }
		public IImmutableList<string> ExcludedSchemas { get; }
		public IImmutableList<string> TenantIdColumnNames { get; }
		public IImmutableList<TableIdentifier> PartitionedTables { get; }

		internal bool IsOracle
		{
			get { return DatabaseType == DatabaseType.Oracle; }
		}

		public SqlScriptValidationDatabase(
			string databaseName,
			DatabaseType databaseType,
			SqlScriptValidationDatabaseOptions options = SqlScriptValidationDatabaseOptions.None,
			IList<string> excludedSchemas = null,
			IList<string> tenantIdColumnNames = null,
			IList<TableIdentifier> partitionedTables = null)
		{
			Name = databaseName;
			DatabaseType = databaseType;
			Options = options;
			ExcludedSchemas = ToImmutableListOrEmpty(excludedSchemas);
			TenantIdColumnNames = ToImmutableListOrEmpty(tenantIdColumnNames);
			PartitionedTables = ToImmutableListOrEmpty(partitionedTables);
		}

		/// <summary>
		/// A null or empty input gives ImmutableList&lt;TType&gt;.Empty, so callers never see null
		/// lists.
		/// </summary>
		internal static ImmutableList<TType> ToImmutableListOrEmpty<TType>(
			IList<TType> values)
		{
			if (!values.IsNullOrEmpty())
			{
				return ImmutableList.ToImmutableList(values);
			}
			return ImmutableList<TType>.Empty;
		}
	}

	public sealed class SqlScriptValidationParameters
	{
		public string DomainName { get; }
		public string DefaultRootDirectory { get; }
		public IImmutableDictionary<string, SqlScriptValidationDatabase> Databases { get; }

		public SqlScriptValidationParameters(
			string domainName,
			string defaultRootDirectory,
			IList<SqlScriptValidationDatabase> databases)
		{
			// An empty list raises ArgumentNullException as well, not only a null one.
			if (databases.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(databases));
			}
			DomainName = domainName;
			DefaultRootDirectory = defaultRootDirectory;
			// Keyed by Name; two databases with the same name make ToImmutableDictionary throw,
			// because they are distinct objects.
			Databases = ImmutableDictionary.ToImmutableDictionary(databases, (item) => item.Name);
		}
	}
}
