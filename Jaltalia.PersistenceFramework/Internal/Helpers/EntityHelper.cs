using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Internal.Helpers
{	/// <summary>Provides helper methods used by the Jaltalia.PersistenceFramework infrastructure.</summary>
	public sealed class EntityHelper
	{	private static readonly ConcurrentDictionary<(string, string, string), IDataContextHelper> knownHelpers = [];

		/// <summary>
		/// Optional resolver tried before scanning the known entity types.
		/// </summary>
		public static Func<TableIdentifier, Type>? GetEntityClassFromTableIdentifier { get; set; }

		/// <summary>Returns a list of entities filled with the data rows from the supplied table.</summary>
		/// <param name="table">The table which rows should be used to instantiate the business entities.</param>
		/// <param name="context">The data context in which to create the entities.
		/// The table has to resemble the columns of a database table which is registered in the domain model.</param>
		/// <returns>A <see cref="List{T}"/> of <see cref="IBusinessEntity">business entities</see>.</returns>
		/// <exception cref="ArgumentNullException">Parameter <strong>table</strong> or <strong>context</strong> is a null reference.</exception>
		/// <exception cref="System.Collections.Generic.KeyNotFoundException">
		/// 	Parameter <strong>table</strong> does not have one of the needed extended properties <em>(i.e. "DatabaseName", "SchemaName" or "TableName")</em>.
		/// </exception>
		/// <exception cref="InvalidOperationException"><strong>Inner Exception:</strong> Type of row could not be determined.</exception>
		/// <exception cref="ArgumentException">
		/// <strong>Inner Exception:</strong> Needed values (like primary keys etc.) are not within table.
		/// -or-<br/>
		/// Error while using Reflection to create business entity.
		/// -or-<br/><em>Following are inner exceptions coming from updating the business entity:</em>
		/// <list type="bullet">
		/// 	<item>
		/// 		<description>Column length to long.</description>
		/// 	</item>
		/// 	<item>
		/// 		<description>Column type does not match with field type.</description>
		/// 	</item>
		/// 	<item>
		/// 		<description>Column not found.</description>
		/// 	</item>
		/// </list>
		/// </exception>
		public static IList<IBusinessEntity> CreateEntities(DataTable table, DataContext context)
		{	if (table == null) throw new ArgumentNullException(nameof(table));
			if (context == null) throw new ArgumentNullException(nameof(context));

			// Resolving the helper first makes a table with missing extended properties fail even
			// when it has no rows.
			var helper = GetHelper(table);
			var result = new List<IBusinessEntity>(table.Rows.Count);

			// An empty table yields an empty list, not null.
			foreach (var row in table.Rows.OfType<DataRow>())
			{	result.Add(CreateEntity(context, helper, row));
			}

			return result;
		}

		internal static void Reset()
		{	knownHelpers.Clear();
			GetEntityClassFromTableIdentifier = null;
		}

		private static IDataContextHelper GetHelper(DataTable table)
		{	string GetProperty(string propertyName)
			{	if (table.ExtendedProperties[propertyName] is String result && !result.IsNullOrEmpty()) return result;
				throw new KeyNotFoundException(JaltaliaErrors.TablePropertyNotFound.FormatWith(propertyName));
			}

			// GetOrAdd may run the factory more than once under contention; only one result is
			// stored.
			return knownHelpers.GetOrAdd((GetProperty("DatabaseName"), GetProperty("SchemaName"), GetProperty("TableName")),
				identifier =>
				{	var tableIdentifier = new TableIdentifier(identifier.Item1, identifier.Item2, identifier.Item3);
					if (GetEntityClassFromTableIdentifier?.Invoke(tableIdentifier) is { } result)
					{	var helper = DataContextHelper.GetHelper(result);
						// The resolver's type must map to the same table, or the mapping is
						// refused.
						if (helper.TableIdentifier != tableIdentifier) throw new InvalidOperationException(InternalErrors.NoEntityTypeForTable.FormatWith(result.FullName, tableIdentifier));
						return helper;
					}

					// Fallback: first known entity type on this table; none found throws.
					return EntityTypeInspector.KnownBusinessEntityTypes.Select(item => DataContextHelper.GetHelper(item)).FirstOrDefault(item => item.TableIdentifier == tableIdentifier) ?? throw new InvalidOperationException(InternalErrors.EntityTypeNotFound.FormatWith(tableIdentifier));
				});
		}

		private static IBusinessEntity CreateEntity(DataContext context, IDataContextHelper helper, DataRow row)
		{	EntityKey? primaryKey = null;

			string GetPrimaryKeyPart(string columnName)
			{	var temp = Convert.ToString(GetDbValue(columnName), CultureInfo.InvariantCulture);
				// A missing column, DBNull or empty string in a key column throws, so no entity
				// gets a partial key.
				if (temp.IsNullOrEmpty()) throw new InvalidOperationException(InternalErrors.KeyFieldIsNull.FormatWith(columnName));

				return temp;
			}

			object? GetDbValue(string columnName)
			{	if (!row.Table.Columns.Contains(columnName)) return null;
				var temp = row[columnName];
				// DBNull and empty strings both become null, so an empty string is stored as null.
				if (temp is DBNull || temp is String theString && theString.Length == 0) return null;

				return temp;
			}

			foreach (var field in helper.PrimaryKeyFields)
			{	primaryKey = EntityKey.CreateOrAdd(primaryKey, GetPrimaryKeyPart(field.DbFieldName), false);
			}

			var result = helper.CreateEntity(primaryKey, context);
			// Read-only and key fields are skipped; the key was already given at creation.
			foreach (var field in helper.DatabaseFields.Where(field => !field.IsReadOnly && !field.IsPrimaryKeyField))
			{	field.SetValue(result, GetDbValue(field.DbFieldName));
			}

			return result;
		}
	}
}
