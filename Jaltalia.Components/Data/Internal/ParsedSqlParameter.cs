/*
 * One collected SQL parameter occurrence. Count numbers repeats of a name from 1, and SuffixedName
 * appends the count from 2 on, so 'id' and then 'id2'.
 */
using System.Diagnostics;

namespace Jaltalia.Data.Internal
{
  [DebuggerDisplay("{Name}: {Count}")]
  public sealed class ParsedSqlParameter
  {
    public string Name { get; set; }

    public string SuffixedName => (Count <= 1) ? Name : Name + Count;

    public int Count { get; }

    internal ParsedSqlParameter(string name, int count)
    {
      Name = name;
      Count = count;
    }
  }
}
