/*
 * Defines combinable flags, one bit per option from 1 to 128. All is 255, every bit set, including
 * the obsolete CacheSchema; None is zero.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
  [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
  [Flags]
  public enum DataTableConstraints
  {
    [EnumMember] None = 0,
    [EnumMember] ExtendedProperties = 1,
    [EnumMember] Constraints = 2,
    [EnumMember] PrimaryKeys = 4,
    [EnumMember] DefaultValues = 8,
    [EnumMember] MaxLengths = 16,
    [EnumMember] NullCheck = 32,
    [EnumMember] [Obsolete("Bitte nicht mehr nutzen.")] CacheSchema = 64,
    [EnumMember] RequiresData = 128,
    [EnumMember] All = 255,
  }
}
