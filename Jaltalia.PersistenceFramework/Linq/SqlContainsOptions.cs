/*
 * Combinable bit flags for SQL contains matching: replace or escape special characters, and append
 * a wildcard character.
 */
using System;

namespace Jaltalia.PersistenceFramework.Linq
{
    [Flags]
    public enum SqlContainsOptions
    {
        None = 0,
        ReplaceSpecialCharacters = 1 << 0,
        AppendWildcardCharacter = 1 << 1,
        EscapeSpecialCharacters = 1 << 2,
    }
}
