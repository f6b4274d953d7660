using System.ComponentModel;

namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Denotes that the marked type can be used as a "relevant parameter" of a method.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IMethodLoggerAwareParameter
    {
        /// <summary>
        /// The name used for this parameter when a method call is logged.
        /// </summary>
        string RelevantName { get; }
    }
}
