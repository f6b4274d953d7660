using System;

namespace Jaltalia.Workflow;

/// <summary>
/// An attribute used to define process parameters
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
public sealed class ProcessParameterAttribute : System.Attribute
    , IEquatable<ProcessParameterAttribute>
{
    /// <summary>
    /// Gets the name of the process parameter.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the type of the process parameter.
    /// </summary>
    public Type ProcessParameterType { get; }

    /// <summary>
    /// Indicates whether this instance and a specified object are equal.
    /// </summary>
    /// <param name="other">Another object to compare to.</param>
    /// <returns>
    /// <c>true</c> if <paramref name="other"/> and this instance are the same type and represent the same value; otherwise, <c>false</c>.
    /// </returns>
    public bool Equals(ProcessParameterAttribute? other)
    {
        // Two attributes are equal when name and parameter type match, which lets a HashSet drop
        // the same parameter declared on several steps.
        return other != null
            && Name == other.Name
            && ProcessParameterType == other.ProcessParameterType;
    }

    /// <summary>
    /// Returns a value indicating whether this instance is equal to a specified object.
    /// </summary>
    /// <param name="obj">An object to compare with this instance.</param>
    /// <returns>
    /// <c>true</c> if <paramref name="obj"/> has the same value as this instance; otherwise, <c>false</c>.
    /// </returns>
    public override bool Equals(object? obj)
    {
        // Objects of any other type fall back to reference equality.
        if (obj is not ProcessParameterAttribute other)
            return base.Equals(obj);

        return Equals(other);
    }
}
