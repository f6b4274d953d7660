/*
 * Defines ascending and descending sort order as a serializable data contract enum.
 */
using System.Runtime.Serialization;

namespace Jaltalia.ComponentModel
{
  [DataContract(Namespace = ComponentModelContract.Namespace)]
  public enum SortDirection
  {
    [EnumMember] Ascending,
    [EnumMember] Descending,
  }
}
