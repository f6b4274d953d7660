/*
 * Compares pairs of strings item by item with ordinal, case-insensitive rules, so ("dbo",
 * "Orders") equals ("DBO", "orders"). The hash is the XOR of both items' case-insensitive hashes,
 * so equal pairs always hash alike.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Validation.Internal;
internal sealed class TableNameComparer : IEqualityComparer<(string, string)>
{
    internal static TableNameComparer Default { get; } = new();
    bool IEqualityComparer<(string, string)>.Equals((string, string) x, (string, string) y)
    {
        return StringComparer.OrdinalIgnoreCase.Equals(x.Item1, y.Item1) && StringComparer.OrdinalIgnoreCase.Equals(x.Item2, y.Item2);
    }
    int IEqualityComparer<(string, string)>.GetHashCode((string, string) item)
    {
        unchecked
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(item.Item1) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(item.Item2);
        }
    }
}
