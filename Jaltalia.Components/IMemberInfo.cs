/*
 * Defines metadata for a member: its names, a culture-specific name lookup, a read-only flag and
 * its type.
 */
using System;
using System.Globalization;

namespace Jaltalia
{
  public interface IMemberInfo
  {
    string MemberName { get; }
    string DisplayName { get; }

    string GetCultureSpecificName(CultureInfo cultureInfo);

    bool IsReadOnly { get; }
    Type MemberType { get; }
  }
}
