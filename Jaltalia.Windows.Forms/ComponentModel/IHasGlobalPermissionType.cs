/*
 * Exposes a Type that implementers tie to global permission checks.
 */
using System;

namespace Jaltalia.ComponentModel
{
    public interface IHasGlobalPermissionType
    {
        Type GlobalPermissionType { get; }
    }
}
