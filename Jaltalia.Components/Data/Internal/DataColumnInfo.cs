using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data.Internal
{
  /// <summary>
  /// Reads the LogChanges extended property of a column to decide whether it belongs to the primary
  /// table.
  /// </summary>
  [DebuggerDisplay("Column = {Column}")]
  internal sealed class DataColumnInfo
  {
    internal DataColumn Column { get; }

    internal LogChangesKind LogChanges { get; }

    internal bool IsPrimaryKey { get; }

    internal bool IsColumnOfPrimaryTable { get; }

    internal bool IsCalculated { get; }

    internal DataColumnInfo(DataColumn dataColumn, IList<DataColumn> primaryKey)
    {
      Column = dataColumn;

      int logValueCode;
      object extendedProperty = dataColumn.ExtendedProperties["LogChanges"];
      if (extendedProperty is int)
        logValueCode = (int) extendedProperty;
      else
      {
        // A missing or unparsable value becomes -1, marking a column not of the primary table.
        if ((!(extendedProperty is string str) || !int.TryParse(str, out logValueCode)))
          logValueCode = -1;

        // A parsed string is stored back as int so later reads take the faster path.
        if (logValueCode >= 0)
          dataColumn.ExtendedProperties["LogChanges"] = logValueCode;
      }

      // The key is read before the early return: when no column carries LogChanges, every
      // column is used and its key columns still belong in the where clause.
      IsPrimaryKey = primaryKey.Contains(dataColumn);
      IsColumnOfPrimaryTable = logValueCode >= 0;
      if (!IsColumnOfPrimaryTable)
        return;

      LogChanges = (LogChangesKind) logValueCode;

      // Any non-null IsCalculated property marks the column as calculated, whatever its value.
      IsCalculated = !(dataColumn.ExtendedProperties["IsCalculated"] is null);
    }
  }
}
