/*
 * Internal description of a type: its TypeCode and whether it is nullable or an enum, plus an
 * Unbox helper for values.
 */
using System;

namespace Jaltalia.Internal
{
    internal interface ITypeInfo
    {
        object Unbox(object value);
        System.TypeCode TypeCode { get; }
        System.Type Type { get; }
        bool IsNullable { get; }
        bool IsEnum { get; }
    }
}
