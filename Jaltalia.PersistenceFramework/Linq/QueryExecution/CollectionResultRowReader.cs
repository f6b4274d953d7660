/*
 * Buffers a single result row and answers the projection's requests for values and entities from
 * it. ReadXml resets the buffer, then copies a DataRow's attribute values into slots aligned with
 * the mapper's projection columns. GetValue converts one slot to the requested type. GetEntity
 * materializes an entity from several slots. Aggregate roots materialized in a row are remembered
 * so that aggregated entities requested later in the same row attach to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.QueryExecution
{
    /// <summary>
    /// An <see cref="IDatabaseResultRow"/> implementation that reads single result rows from the server output.
    /// </summary>
    internal sealed class CollectionResultRowReader : IDatabaseResultRow
    {
        private readonly string[] receivedDataValues;
        private readonly IList<IAggregateRoot> receivedAggregateRoots = new List<IAggregateRoot>();
        private readonly IPersistenceFrameworkMapper mapper;
        private readonly IList<ProjectionColumn> projectionColumns;

        internal CollectionResultRowReader(IPersistenceFrameworkMapper mapper)
        {
            this.mapper = mapper;
            this.projectionColumns = mapper.ProjectionColumns;
            // One slot per projection column; a ColumnID's Position indexes this array directly.
            receivedDataValues = new string[projectionColumns.Count];
        }

        private object MaterializeAggregatedEntity(IEnumerable<string> fieldValues, IDataContextHelper helper)
        {
            // Takes the most recently materialized root of the matching type in this row. This
            // means the projection must request the root before its aggregated entities, or
            // SelectRootFirst is thrown.
            var entity = receivedAggregateRoots.LastOrDefault(helper.RootType.IsInstanceOfType);
            if (entity == null) throw ExceptionBuilder.InvalidOperation(LinqErrors.SelectRootFirst, TypeDisplayHelper.GetShortTypeName(helper.RootType), TypeDisplayHelper.GetShortTypeName(helper.EntityType));
            return helper.MaterializeEntity(mapper.DataContext, fieldValues, entity);
        }

        private object MaterializeRootEntity(IEnumerable<string> fieldValues, IDataContextHelper helper)
        {
            // A null result is not recorded as a root, so it can never become the parent of an
            // aggregated entity.
            var entity = (IAggregateRoot) helper.MaterializeEntity(mapper.DataContext, fieldValues, null);
            if (entity != null)
            {
                receivedAggregateRoots.Add(entity);
            }
            return entity;
        }

        internal IDatabaseResultRow ReadXml(XmlReader reader)
        {
            Array.Clear(receivedDataValues, 0, receivedDataValues.Length);
            receivedAggregateRoots.Clear();
            // With no attributes, every slot stays null and the row reads as all-null values.
            if (!reader.MoveToFirstAttribute()) return this;
            for (int i = 0; i < receivedDataValues.Length; i++)
            {
                // Makes a single forward pass, so attributes must follow projection column order,
                // and columns without an attribute stay null. For columns A,B,C and attributes
                // A,C: A fills slot 0, B is skipped, and C fills slot 2. With attributes C,A, only
                // C is stored.
                if (reader.Name != projectionColumns[i].ColumnId.ColumnName) continue;
                receivedDataValues[i] = reader.Value;
                if (!reader.MoveToNextAttribute()) return this;
            }
            return this;
        }

        #region IDatabaseResultRow

        TEntity IDatabaseResultRow.GetEntity<TEntity>(params ColumnID[] columnIDs)
        {
            var helper = mapper.GetHelper(typeof(TEntity));
            // The values are selected lazily and read from the buffer when the helper enumerates
            // them during materialization.
            IEnumerable<string> fieldValues = Check.ArgumentList(columnIDs, "columnIDs").Select(id => receivedDataValues[id.Position]);
            return (TEntity) (typeof(IAggregated).IsAssignableFrom(typeof(TEntity))
                ? MaterializeAggregatedEntity(fieldValues, helper)
                : MaterializeRootEntity(fieldValues, helper));
        }

        T IDatabaseResultRow.GetValue<T>(ColumnID columnID)
        {
            // Only the upper bound is checked.
            if (columnID.Position >= receivedDataValues.Length)
            {
                throw ExceptionBuilder.OutOfRange("columnID", LinqErrors.InvalidColumnIndex, columnID.ColumnName, columnID.Position,
                    receivedDataValues.Length);
            }
            string value = receivedDataValues[columnID.Position];
            // Both null and an empty string give default(T). For example, an empty attribute
            // yields null for string and 0 for int.
            if (value.IsNullOrEmpty()) return default(T);
            if (typeof(T) == typeof(string)) return (T) (object) value;
            IFieldInfo memberInfo = projectionColumns[columnID.Position].FieldInfo;
            // Parsing by the column's field info takes precedence over every type-based rule
            // below.
            if (memberInfo != null) return (T) memberInfo.Parse(value);
            var type = LinqQueryHelper.GetNonNullableValueType(typeof(T));
            // Accepts boolean text for integer columns and digit text for boolean columns. For
            // example, "True" becomes 1, "0" becomes false, and "5" becomes true.
            if (typeof(int) == type && char.IsLetter(value, 0) && bool.TryParse(value, out var boolVal))
            {
                return (T) (object) (boolVal ? 1 : 0);
            }
            if (typeof(bool) == type && char.IsDigit(value, 0) && int.TryParse(value, out var intVal))
            {
                return (T) (object) (intVal != 0);
            }
            // Booleans, enums, and types whose TypeCode is Empty, Object or DBNull (such as Guid)
            // are parsed by the mapper. The remaining primitive types are parsed below.
            if (typeof(bool) == type || type.IsEnum || Type.GetTypeCode(type) <= TypeCode.DBNull)
            {
                return mapper.ParseObject<T>(value);
            }
            // Uses the invariant culture, so "1.5" parses to 1.5 whatever the thread culture is.
            return (T) Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
