using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Reflection;

namespace Jaltalia.Runtime.InteropServices
{
    /// <summary>
    /// Represents the method name used by a request or return object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ComMethodContractAttribute : Attribute
    {
        /// <summary>
        /// Gets the COM client ProgId.
        /// </summary>
        public string ProgId { get; }

        /// <summary>
        /// Gets the method name being called.
        /// </summary>
        public string MethodName { get; }

        /// <summary>
        /// Tries to get the attribute declared on the request type.
        /// </summary>
        internal static bool TryGet<TRequest>([NotNullWhen(true), MaybeNullWhen(false)] out ComMethodContractAttribute attribute)
        {
            // Only attributes declared on the type itself count; inherited ones are ignored.
            attribute = typeof(TRequest).GetCustomAttributes<ComMethodContractAttribute>(false).FirstOrDefault();
            return attribute != null;
        }
    }
}
