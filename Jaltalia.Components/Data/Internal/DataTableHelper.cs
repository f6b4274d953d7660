/*
 * Turns the pending edits of a DataTable into an UpdateDatabase change set. GetChanges asks
 * CreateUpdateTable for one UpdateTable, which picks the columns whose LogChanges extended
 * property holds a non-negative code, or all columns when none does. It then builds one
 * UpdateObject per added, modified or deleted row, with one UpdateColumn per chosen column.
 * SchemaName and TableName extended properties are always required, DatabaseName only when there
 * are changes. RemoveConstraints separately strips the constraint kinds not flagged to remain.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Internal
{
  public static class DataTableHelper
  {
    /// <summary>
    /// When no row yields changes, an UpdateDatabase without tables is returned before DatabaseName
    /// is read.
    /// </summary>
    public static UpdateDatabase GetChanges(DataTable dataTable, bool includeAllColumnsInWhere = false)
    {
      var updateDatabase = new UpdateDatabase();

      var updateTable = CreateUpdateTable(dataTable, includeAllColumnsInWhere);
      if (!updateTable.HasChanges)
        return updateDatabase;

      var databaseName = GetTableProperty(dataTable, "DatabaseName");
      // The name is taken when the change set has none; a different existing name throws
      // InvalidOperationException.
      if (updateDatabase.DatabaseName.IsNullOrEmpty())
        updateDatabase.DatabaseName = databaseName;
      else if (databaseName != updateDatabase.DatabaseName)
        throw new InvalidOperationException(
          JaltaliaErrors.DatabaseNameDoesNotMatch.FormatWith(databaseName, dataTable, updateDatabase.DatabaseName));

      updateDatabase.Tables.Add(updateTable);
      return updateDatabase;
    }

    private static UpdateTable CreateUpdateTable(DataTable dataTable, bool includeAllColumnsInWhere)
    {
      if (dataTable == null)
        throw new ArgumentNullException(nameof(dataTable));

      var updateTable = new UpdateTable(GetTableProperty(dataTable, "SchemaName"), GetTableProperty(dataTable, "TableName"));

      IList<DataColumnInfo> columnInfoItems =
        new List<DataColumnInfo>(dataTable.Columns.Count);
      IList<DataColumn> primaryKey = new List<DataColumn>(dataTable.PrimaryKey);
      foreach (var dataColumn in dataTable.Columns.OfType<DataColumn>())
      {
        var columnInfo = new DataColumnInfo(dataColumn, primaryKey);
        if (columnInfo.IsColumnOfPrimaryTable)
          columnInfoItems.Add(columnInfo);
      }

      // When no column has a valid LogChanges code, every column is used, each with the default
      // LogChanges and IsCalculated false.
      if (columnInfoItems.Count == 0)
      {
        foreach (var dataColumn in dataTable.Columns.OfType<DataColumn>())
          columnInfoItems.Add(new DataColumnInfo(dataColumn, primaryKey));
      }

      foreach (DataRow dataRow in dataTable.Rows.OfType<DataRow>())
      {
        // Unchanged rows are skipped because GetUpdateKind throws for any state other than Added,
        // Deleted and Modified.
        if (dataRow.RowState == DataRowState.Unchanged)
          continue;

        var updateObject = CreateUpdateObject(dataRow, columnInfoItems, includeAllColumnsInWhere);
        if (updateObject.HasChanges)
          updateTable.Objects.Add(updateObject);
      }

      return updateTable;
    }

    /// <summary>
    /// Inserts and deletes always count as changed; an update counts only when a kept column
    /// reports ChangeValue. Otherwise the columns are cleared, so a Modified row whose original and
    /// current values are all equal yields an object with no columns.
    /// </summary>
    private static UpdateObject CreateUpdateObject(DataRow dataRow, IList<DataColumnInfo> columnInfoItems,
      bool includeAllColumnsInWhere)
    {
      var updateObject = new UpdateObject {UpdateKind = GetUpdateKind(dataRow.RowState)};

      bool changeValue = updateObject.UpdateKind == UpdateKind.Insert || updateObject.UpdateKind == UpdateKind.Delete;

      foreach (var columnInfo in columnInfoItems)
      {
        var updateColumn = CreateUpdateColumn(updateObject, dataRow, columnInfo, includeAllColumnsInWhere);
        if (updateColumn.IgnoreValue)
          continue;

        updateObject.Columns.Add(updateColumn);
        changeValue |= updateColumn.ChangeValue;
      }

      if (!changeValue)
        updateObject.Columns.Clear();

      return updateObject;
    }

    private static UpdateColumn CreateUpdateColumn(UpdateObject updateObject, DataRow dataRow,
      DataColumnInfo columnInfo, bool includeAllColumnsInWhere)
    {
      var updateColumn = new UpdateColumn();

      var column = columnInfo.Column;
      updateColumn.Name = column.ColumnName;
      // LogValue starts true for Always and OnlyWhenChanged; the update branch narrows it to
      // Always when the value did not change.
      updateColumn.LogValue = columnInfo.LogChanges == LogChangesKind.Always ||
        columnInfo.LogChanges == LogChangesKind.OnlyWhenChanged;
      updateColumn.IsPrimaryKey = columnInfo.IsPrimaryKey;

      switch (updateObject.UpdateKind)
      {
        case UpdateKind.Insert:
          // A calculated column sends no value on insert and is marked as not changed, not key,
          // not filtering and not logged.
          if (columnInfo.IsCalculated)
            updateColumn.ChangeValue = updateColumn.IsPrimaryKey = updateColumn.UseInWhereClause = updateColumn.LogValue = false;
          else
            updateColumn.Value = GetColumnValue(dataRow, column, DataRowVersion.Current);
          break;

        case UpdateKind.Update:
          updateColumn.UseInWhereClause = columnInfo.IsPrimaryKey || includeAllColumnsInWhere;

          updateColumn.OldValue = GetColumnValue(dataRow, column, DataRowVersion.Original);
          updateColumn.NewValue = GetColumnValue(dataRow, column, DataRowVersion.Current);
          // Example: original 5 and current 5 give ChangeValue false, and 5 is kept in Value only
          // if the column is always logged or filters the row. Original 5 and current 7 keep both
          // values, but OldValue is dropped when the column neither logs nor filters.
          if (object.Equals(updateColumn.OldValue, updateColumn.NewValue))
          {
            updateColumn.ChangeValue = false;
            updateColumn.LogValue = columnInfo.LogChanges == LogChangesKind.Always;
            if (updateColumn.LogValue || updateColumn.UseInWhereClause)
              updateColumn.Value = updateColumn.NewValue;

            updateColumn.OldValue = updateColumn.NewValue = null;
          }
          else if (!updateColumn.LogValue && !updateColumn.UseInWhereClause)
            updateColumn.OldValue = null;
          break;

        case UpdateKind.Delete:
          updateColumn.UseInWhereClause = columnInfo.IsPrimaryKey || includeAllColumnsInWhere;
          // Only the original version is read, because the current values of a deleted row cannot
          // be read.
          updateColumn.Value = GetColumnValue(dataRow, column, DataRowVersion.Original);
          break;

        default:
          throw new NotSupportedException(
            JaltaliaErrors.RowModificationNotSupported.FormatWith(updateObject.UpdateKind));
      }

      return updateColumn;
    }

    /// <summary>
    /// DBNull and null both become null, and an empty string becomes null only in the Current
    /// version, so an original '' stays ''.
    /// </summary>
    private static object GetColumnValue(DataRow row, DataColumn column, DataRowVersion version)
    {
      var value = row[column, version];

      if (value == null || value is DBNull)
        return null;

      if (version == DataRowVersion.Current && value is string text && text.Length == 0)
        return null;

      return value;
    }

    private static UpdateKind GetUpdateKind(DataRowState rowState)
    {
      switch (rowState)
      {
        case DataRowState.Added:
          return UpdateKind.Insert;

        case DataRowState.Deleted:
          return UpdateKind.Delete;

        case DataRowState.Modified:
          return UpdateKind.Update;

        default:
          throw new NotSupportedException(JaltaliaErrors.RowModificationNotSupported.FormatWith(rowState));
      }
    }

    /// <summary>
    /// A value that is missing, empty or not a string throws KeyNotFoundException, since 'as' turns
    /// a non-string into null.
    /// </summary>
    private static string GetTableProperty(DataTable dataTable, string propertyName)
    {
      if (dataTable == null)
        throw new ArgumentNullException(nameof(dataTable));

      string schemaName = dataTable.ExtendedProperties[propertyName] as string;
      if (schemaName.IsNullOrEmpty())
        throw new KeyNotFoundException(JaltaliaErrors.TablePropertyNotFound.FormatWith(propertyName));

      return schemaName;
    }

    /// <summary>
    /// Each DataTableConstraints flag names a kind to keep, and every unflagged kind is removed;
    /// All returns at once. Example: PrimaryKeys alone keeps the key but clears constraints,
    /// extended properties, default values, max lengths and null checks.
    /// </summary>
    public static void RemoveConstraints(this DataTable dataTable, DataTableConstraints remainingConstraints)
    {
      if (dataTable == null)
        throw new ArgumentNullException(nameof(dataTable));

      if (remainingConstraints == DataTableConstraints.All)
        return;

      if (!remainingConstraints.HasFlag(DataTableConstraints.Constraints))
        dataTable.Constraints.Clear();

      if (!remainingConstraints.HasFlag(DataTableConstraints.ExtendedProperties))
        dataTable.ExtendedProperties.Clear();

      if (!remainingConstraints.HasFlag(DataTableConstraints.PrimaryKeys))
        dataTable.PrimaryKey = Array.Empty<DataColumn>();

      foreach (var dataColumn in dataTable.Columns.OfType<DataColumn>())
      {
        if (!remainingConstraints.HasFlag(DataTableConstraints.DefaultValues) && !(dataColumn.DefaultValue is DBNull))
          dataColumn.DefaultValue = null;

        // A MaxLength of -1 lifts the length limit of a DataColumn.
        if (!remainingConstraints.HasFlag(DataTableConstraints.MaxLengths) && dataColumn.MaxLength > 0)
          dataColumn.MaxLength = -1;

        if (!remainingConstraints.HasFlag(DataTableConstraints.NullCheck))
          dataColumn.AllowDBNull = true;

        if (!remainingConstraints.HasFlag(DataTableConstraints.ExtendedProperties))
          dataColumn.ExtendedProperties.Clear();
      }
    }
  }
}
