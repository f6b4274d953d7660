namespace Jaltalia.Diagnostics;

/// <summary>
/// Thrown instead of calling while a <see cref="CircuitBreaker"/> is open; the inner exception is the
/// failure that opened it.
/// </summary>
[Serializable]
public sealed class OpenCircuitException : Exception
{
    public OpenCircuitException(Exception innerException)
        : base("The circuit is open: " + innerException?.Message, innerException)
    {
    }

    private OpenCircuitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }
}
