using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Runtime.InteropServices.Serialization
{
    /// <summary>
    /// Represents the XML serialization result.
    /// </summary>
    internal sealed class ComSerializationResult
    {
        /// <summary>
        /// Gets the parameter count.
        /// </summary>
        internal int ParameterCount { get; }

        /// <summary>
        /// Gets the serialized parameters.
        /// </summary>
        internal string Parameters { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComSerializationResult"/> class.
        /// </summary>
        /// <param name="parameterCount">The parameter count.</param>
        /// <param name="parameters">The serialized parameters.</param>
        internal ComSerializationResult(int parameterCount, string parameters)
        {
            // ParameterCount matches the number of elements written under Parameters.
            ParameterCount = parameterCount;
            Parameters = parameters;
        }
    }
}
