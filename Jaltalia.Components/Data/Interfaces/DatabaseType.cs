/*
 * Defines database kinds as a data contract enum; Unknown is zero, the default value.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
  [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
  public enum DatabaseType
  {
    [EnumMember] Unknown,
    [EnumMember] SqlServer,
    [EnumMember] Oracle,
    [EnumMember] Ldap,
    [EnumMember] LocalSqlServer,
    [EnumMember] PostgreSql,
  }
}
