/*
 * Defines days as combinable bit flags starting with Sunday at 1; for example, Monday|Friday is
 * 34, and all seven days together make 127.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Jaltalia
{
  [DataContract(Namespace = "http://jaltalia.example")]
  [ComVisible(true)]
  [Flags]
  public enum DaysOfWeek
  {
    [EnumMember] Sunday = 1,
    [EnumMember] Monday = 2,
    [EnumMember] Tuesday = 4,
    [EnumMember] Wednesday = 8,
    [EnumMember] Thursday = 16,
    [EnumMember] Friday = 32,
    [EnumMember] Saturday = 64,
  }
}
