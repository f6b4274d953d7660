using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Workflow.Messaging;

///<summary>
///Serialized value of a state variable of a state machine instance.
///</summary>
public interface IVariableValueDto
{
    /// <summary>
    /// The type of the value stored in property <see cref="Value"/>.
    /// </summary>
    VariableType Type { get; set; }

    /// <summary>
    /// The value of a variable.
    /// </summary>
    /// <remarks>
    /// <see cref="Value"/> can be every object.
    /// </remarks>
    object? Value { get; set; }

    /// <summary>
    /// Returns the value of this IVariableValue as a value of type <typeparamref name="TResult"/>
    /// </summary>
    /// <typeparam name="TResult">The target type to convert this value to.</typeparam>
    /// <returns>Null if this variable is not set.</returns>
    [return: MaybeNull]
    [SuppressMessage("Naming", "CA1716:Identifiers should not match keywords")]
    TResult As<TResult>();
}
