/*
 * Caches metadata for one database: stored-procedure parameter lists keyed by command text, schema
 * name lists per schema kind, and per-schema metadata objects. A missing schema name list is
 * fetched through a server borrowed from the pool and kept until Dispose. Table lookups go through
 * the cached schema, which caches its own tables.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using Jaltalia.Collections.Concurrent;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Server
{
	internal sealed class MetaDatabase : IDisposable
	{
		private readonly string databaseName;

		private IList<string> tableSchemaNames;
		private IList<string> sequenceSchemaNames;

		/// <summary>
		/// Stored parameters are made with the caller's clone method and cloned again when applied,
		/// so commands get copies rather than the cached instances.
		/// </summary>
		private readonly ICacheDictionary<string, List<DbParameter>> procedures = new CacheDictionary<string, List<DbParameter>>();
		private readonly ICacheDictionary<string, MetaSchema> schemas = new CacheDictionary<string, MetaSchema>();

		internal MetaDatabase(string databaseName)
		{
			this.databaseName = databaseName;
		}

		internal bool TryGetProcedureParameters(DbCommand command, Func<DbParameter, DbParameter> cloneMethod)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			if (cloneMethod == null) throw new ArgumentNullException(nameof(cloneMethod));

			// Returns false and leaves the command unchanged when nothing is cached under its
			// text.
			var found = this.procedures.TryGetValue(command.CommandText, out var parameters);
			if (found)
			{
				foreach (var parameter in parameters)
				{
					command.Parameters.Add(cloneMethod(parameter));
				}
			}

			return found;
		}

		internal void AddProcedureParameters(DbCommand command, Func<DbParameter, DbParameter> cloneMethod)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));
			if (cloneMethod == null) throw new ArgumentNullException(nameof(cloneMethod));

			var parameters = new List<DbParameter>(command.Parameters.Count);
			foreach (var parameter in command.Parameters.OfType<DbParameter>())
			{
				parameters.Add(cloneMethod(parameter));
			}

			// TryAdd keeps the first list stored for a command text, and later calls for that text
			// change nothing until RemoveProcedureParameters removes it.
			this.procedures.TryAdd(command.CommandText, parameters);
		}

		internal void RemoveProcedureParameters(DbCommand command)
		{
			if (command == null) throw new ArgumentNullException(nameof(command));

			this.procedures.TryRemove(command.CommandText);
		}

		// Internals only
		internal MetaSchema GetMetaSchema(string schemaName)
		{
			if (!this.schemas.TryGetValue(schemaName, out var schema))
			{
				schema = new MetaSchema(this.databaseName, schemaName);
				// Losing a creation race: the extra schema is disposed and the stored one is
				// returned.
				if (!this.schemas.TryAdd(schemaName, schema))
				{
					schema.Dispose();
					schema = this.schemas[schemaName];
				}
			}

			return schema;
		}

		internal MetaTable GetMetaTable(QueryObjectsParameter query, string applicationName, IJaltaliaDbServer server = null)
		{
			return this.GetMetaTable(query.SchemaName, query.TableName, applicationName, server);
		}

		internal MetaTable GetMetaTable(string schemaName, string tableName, string applicationName, IJaltaliaDbServer server = null)
		{
			// Served from the schema's cache when present, because forceFreshTable is passed as
			// false here.
			return this.GetMetaSchema(schemaName).GetMetaTable(tableName, applicationName, false, server);
		}

		internal IList<string> GetSchemaNames(string applicationName, SchemaKind schemaKind)
		{
			IList<string> schemaNames;
			switch(schemaKind)
			{
				case SchemaKind.Table:
					schemaNames = this.tableSchemaNames;
					break;

				case SchemaKind.Sequence:
					schemaNames = this.sequenceSchemaNames;
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(schemaKind));
			}

			// The first call for each kind borrows a pooled server, and the wrapper is disposed
			// right after the query.
			if (schemaNames == null)
			{
				using(var poolWrapper = DbServerPoolManager.GetServer(this.databaseName, applicationName))
				{
					schemaNames = poolWrapper.Server.GetSchemaNames(schemaKind);
				}

				switch(schemaKind)
				{
					case SchemaKind.Table:
						this.tableSchemaNames = schemaNames;
						break;

					case SchemaKind.Sequence:
						this.sequenceSchemaNames = schemaNames;
						break;

					default:
						throw new InvalidOperationException();
				}
			}

			return schemaNames;
		}

		/// <summary>
		/// Clears the cached schema name lists and disposes every cached schema; procedure
		/// parameters stay cached.
		/// </summary>
		public void Dispose()
		{
			this.tableSchemaNames = null;
			this.sequenceSchemaNames = null;

			foreach(var schema in this.schemas.Values)
			{
				schema.Dispose();
			}
			this.schemas.Clear();
		}
	}
}
