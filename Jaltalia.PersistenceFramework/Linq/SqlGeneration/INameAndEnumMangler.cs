/*
 * Transforms identifiers and enum values for SQL generation; MangleEnum may return null.
 */
using System;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal interface INameAndEnumMangler
    {
        string MangleIdentifier(string identifier);
        object? MangleEnum(Type enumType, object value);
    }
}
