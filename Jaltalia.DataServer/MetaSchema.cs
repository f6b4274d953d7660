/*
 * Caches metadata for one schema of one database: table descriptions in a self-cleaning cache,
 * plus table and sequence name lists. Each lookup is served from the cache unless the caller
 * forces a refresh. Otherwise it queries either the server it was given or one borrowed from the
 * pool, then stores the fresh result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server
{
	public sealed class MetaSchema : IDisposable
	{
		private readonly string databaseName;
		private readonly string schemaName;

		private readonly JaltaliaLog logger;

		/// <summary>
		/// Entries expire after the shortest MetaTableCacheTime among all loaded server settings.
		/// </summary>
		private readonly ICacheDictionary<string, MetaTable> metaTables = new SelfCleaningCache<string, MetaTable>(JaltaliaServerConfigurationSection.AllSettings.Min(setting => setting.MetaTableCacheTime));
		private IList<string> tableNames;
		private IList<string> sequenceNames;

		public MetaSchema(string databaseName, string schemaName)
		{
			this.databaseName = databaseName;
			this.schemaName = schemaName;

			this.logger = new JaltaliaLog(nameof(MetaSchema) + "(" + databaseName + "." + schemaName + ")");
		}

		public MetaTable GetMetaTable(string tableName, string applicationName, bool forceFreshTable, IJaltaliaDbServer server = null)
		{
			MetaTable metaTable = null;
			if (!forceFreshTable)
			{
				this.metaTables.TryGetValue(tableName, out metaTable);
			}

			if (metaTable != null)
			{
				return metaTable;
			}

			try
			{
				// Without a server from the caller, a pooled one is borrowed just for this query.
				if (server == null)
				{
					using (var poolWrapper = DbServerPoolManager.GetServer(this.databaseName, applicationName))
					{
						metaTable = poolWrapper.Server.GetMetaTable(this.schemaName, tableName);
					}
				}
				else
				{
					metaTable = server.GetMetaTable(this.schemaName, tableName);
				}
			}
			catch (Exception exception)
			{
				// Failures are logged with the database, schema and table names and then rethrown,
				// so nothing is cached for them.
				this.logger.ErrorFormat(exception, ServerErrors.ErrorWhileRetrievingMetaTable, this.databaseName, this.schemaName, tableName);
				throw;
			}

			// Assigning through the indexer replaces any existing entry, so a forced refresh
			// overwrites the old table.
			this.metaTables[tableName] = metaTable;

			return metaTable;
		}

		public void RemoveMetaTable(MetaTable metaTable)
		{
			if (metaTable == null) throw new ArgumentNullException(nameof(metaTable));

			this.metaTables.TryRemove(metaTable.Identifier.TableName);
		}

		public IList<string> GetTableNames(string applicationName, bool forceFreshData)
		{
			// Name lists have no expiry and stay until a caller forces fresh data.
			if (forceFreshData || this.tableNames == null)
			{
				using (var poolWrapper = DbServerPoolManager.GetServer(this.databaseName, applicationName))
				{
					this.tableNames = poolWrapper.Server.GetTableNames(this.schemaName);
				}
			}

			return this.tableNames;
		}

		public IList<string> GetSequenceNames(string applicationName, bool forceFreshData)
		{
			if (forceFreshData || this.sequenceNames == null)
			{
				using (var poolWrapper = DbServerPoolManager.GetServer(this.databaseName, applicationName))
				{
					this.sequenceNames = poolWrapper.Server.GetSequenceNames(this.schemaName);
				}
			}

			return this.sequenceNames;
		}


		public void Dispose()
		{
			(this.metaTables as IDisposable)?.Dispose();
		}
	}
}
