// Stand-in for the types of the Oracle data provider (Oracle.ManagedDataAccess.Types), which is not served
// for .NET Framework. Only the members the data server calls.
using System.Globalization;

namespace Oracle.ManagedDataAccess.Types
{
  public readonly struct OracleDecimal
  {
    private readonly decimal? value;
    public OracleDecimal(decimal value) => this.value = value;
    public bool IsNull => value == null;
    public decimal Value => value ?? throw new OracleNullValueException();
    public int ToInt32() => decimal.ToInt32(Value);

    /// <summary>Rounds the value to the given number of significant digits.</summary>
    public static OracleDecimal SetPrecision(OracleDecimal value, int precision)
    {
      if (value.IsNull || value.Value == 0m) return value;
      var integerDigits = (int)Math.Floor(Math.Log10((double)Math.Abs(value.Value))) + 1;
      var decimals = Math.Min(28, precision - integerDigits);
      return decimals >= 0 ? new OracleDecimal(Math.Round(value.Value, decimals))
        : new OracleDecimal(Math.Round(value.Value / Pow10(-decimals)) * Pow10(-decimals));
    }

    private static decimal Pow10(int n) => decimal.Parse("1e" + n.ToString(CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
  }

  public readonly struct OracleDate
  {
    private readonly DateTime? value;
    public OracleDate(DateTime value) => this.value = value;
    public bool IsNull => value == null;
    public DateTime Value => value ?? throw new OracleNullValueException();
  }

  public readonly struct OracleString
  {
    private readonly string? value;
    public OracleString(string value) => this.value = value;
    public bool IsNull => value == null;
    public string Value => value ?? throw new OracleNullValueException();
  }

  /// <summary>
  /// These types have no members here; ODP.NET's versions hold a value, with IsNull and members to
  /// read it.
  /// </summary>
  public sealed class OracleBFile { }
  public readonly struct OracleBinary { }
  public sealed class OracleBlob { }
  public sealed class OracleClob { }

  public class OracleTypeException : SystemException
  {
    public OracleTypeException(int number, string message) : base(message) => Number = number;
    public int Number { get; }
  }

  public sealed class OracleNullValueException : OracleTypeException
  {
    public OracleNullValueException() : base(0, "Value is null") { }
  }
}
