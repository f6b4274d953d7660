/*
 * Captures a soft-delete column's alive and deleted markers. Non-string columns get them as
 * integers, and string columns get them with spaces and quotes removed. It also keeps the raw
 * deleted text and whether changes are logged.
 */
using System;
using System.Globalization;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class PseudoDeletedColumnInfo
    {
        internal PseudoDeletedColumnInfo(MetaColumn column)
        {
            ColumnName = column.Name;

            if (column.DataType != typeof(string))
            {
                // Markers are parsed with the invariant culture, so "1" becomes the int 1, and
                // text that is not an integer makes the conversion throw.
                AliveValue = Convert.ToInt32(column.IsAliveValue, CultureInfo.InvariantCulture);
                DeletedValue = Convert.ToInt32(column.IsDeletedValue, CultureInfo.InvariantCulture);
            }
            else
            {
                // Strips spaces and both quote kinds from the ends, so 'N' becomes N.
                AliveValue = column.IsAliveValue.Trim(delimiters);
                DeletedValue = column.IsDeletedValue.Trim(delimiters);
            }

            // Kept untrimmed, unlike DeletedValue.
            IsDeletedLiteral = column.IsDeletedValue;
            LogChanges = column.LogChanges != LogChangesKind.Never;
        }

        internal object AliveValue { get; }

        internal object DeletedValue { get; }

        internal string IsDeletedLiteral { get; }

        internal string ColumnName { get; }

        /// <summary>
        /// Int or string, depending on which branch the constructor took.
        /// </summary>
        internal Type ColumnType => AliveValue.GetType();

        internal bool LogChanges { get; }

        private static readonly char[] delimiters = new char[] { ' ', '\'', '"' };
    }
}
