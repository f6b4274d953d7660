using System;
using System.Runtime.InteropServices;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Marks an enumeration whose values represent global permissions.
    /// </summary>
    /// <remarks>
    /// The global permision must be a value from the <see cref="Enum"/> type that has <see cref="GlobalPermissionAttribute"/> applied
    /// on it.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Enum, Inherited = false)]
    [ComVisible(false)]
    public sealed class GlobalPermissionAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new implementation of <see cref="GlobalPermissionAttribute"/> class.
        /// </summary>
        public GlobalPermissionAttribute()
        {
        }
    }
}
