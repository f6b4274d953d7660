/*
 * Reads column-metadata values from a reader by MetaField position, converting numeric field types
 * to Int32 where needed.
 */
using System;
using System.Data;
using System.Data.Common;

namespace Jaltalia.Data.Server.Internal
{
    internal static class DbDataReaderExtensions
    {
        /// <summary>
        /// Int16 and Decimal fields are converted; any other type goes to GetInt32. Decimal.ToInt32
        /// truncates toward zero, so 12.7 gives 12.
        /// </summary>
        internal static int GetInt32(this DbDataReader reader, MetaField field)
            => Type.GetTypeCode(reader.GetFieldType((int)field)) switch
            {
                TypeCode.Int16 => reader.GetInt16((int)field),
                TypeCode.Decimal => Decimal.ToInt32(reader.GetDecimal((int)field)),
                _ => reader.GetInt32((int)field)
            };

        internal static string GetString(this DbDataReader reader, MetaField field)
            => reader.GetString((int)field);
    }
}
