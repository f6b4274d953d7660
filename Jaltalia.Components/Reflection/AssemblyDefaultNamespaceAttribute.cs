/*
 * Marks an assembly, at most once, with one default namespace string that is fixed by the
 * constructor and read-only afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Jaltalia.Reflection
{
    [ComVisible(false)]
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public sealed class AssemblyDefaultNamespaceAttribute : Attribute
    {
        /// <summary>
        /// The value is stored as given, and null or empty strings are not rejected.
        /// </summary>
        public AssemblyDefaultNamespaceAttribute(string defaultNamespace) => DefaultNamespace = defaultNamespace;

        public string DefaultNamespace { get; }
    }
}
