/*
 * Flags for formatting type names. All, with the value 7, combines the bits 1, 2 and 4.
 */
using System;

namespace Jaltalia.Diagnostics
{
    [Flags]
    public enum TypeDisplayOptions
    {
        None = 0,
        AddNamespace = 1,
        AddGenericParameters = 2,
        AddNamespaceForGenericParameters = 4,
        All = 7
    }
}
