using Jaltalia.Data.Interfaces;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System;

namespace Jaltalia.Data.Server
{
  /// <summary>
  /// Class for optimized serialization of an <see cref="OracleDataReader"/> to an <see cref="System.Xml.XmlWriter"/>.
  /// </summary>
  /// <remarks>
  /// Not used when caching as caching depends on the converted value, not on the raw source value but I was to lazy to remove the code.
  /// </remarks>
  internal sealed class OracleFieldSerializer : DbFieldSerializer
  {
    /// <param name="tableSerializer">The table serializer.</param>
    /// <param name="ordinal">The zero based column ordinal of the field.</param>
    internal OracleFieldSerializer(DbTableSerializer tableSerializer, int ordinal, bool shouldEncodeAttributeNames)
      : base(tableSerializer, ordinal, shouldEncodeAttributeNames)
    {
    }

    protected override Action GetWriteContentAction(Type fieldType)
    {
      if (fieldType == typeof(Decimal))
      {
        return WriteDecimal;
      }
      return base.GetWriteContentAction(fieldType);
    }

    /// <summary>
    /// This seems to be the fastest decimal conversion as of .Net 4.5
    /// </summary>
    private void WriteDecimal()
    {
      var value = ((OracleDataReader)TableSerializer.Reader).GetOracleDecimal(Ordinal);
      // Limits the precision so that value.Value fits into System.Decimal instead of overflowing.
      value = OracleDecimal.SetPrecision(value, decimalPrecision);
      TableSerializer.Writer.WriteString(System.Xml.XmlConvert.ToString(value.Value));
    }

    /// <summary>
    /// The maximum number of decimal places for conversion.
    /// </summary>
    private static readonly int decimalPrecision = (int)Math.Log10((double)Decimal.MaxValue);
  }
}
