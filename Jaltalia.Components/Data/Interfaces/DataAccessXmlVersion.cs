/*
 * Defines versions serialized as 0 and 1; Default is an alias for One.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
  [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
  public enum DataAccessXmlVersion
  {
    [EnumMember(Value = "0")] Zero,
    [EnumMember(Value = "1")] One,
    Default = One,
  }
}
