/*
 * Holds a method name and its arguments; an array passed explicitly to the params parameter is
 * kept by reference, not copied.
 */
namespace Jaltalia.Runtime.InteropServices.Internal
{
    internal readonly struct InvokeMethodParameters
    {
        internal string MethodName { get; }

        internal object?[]? Parameters { get; }

        internal InvokeMethodParameters(string methodName, params object?[] parameters)
        {
            this.MethodName = methodName;
            this.Parameters = parameters;
        }
    }
}
