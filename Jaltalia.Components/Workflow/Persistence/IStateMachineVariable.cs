namespace Jaltalia.Workflow.Persistence;

///<summary>Variable that is associated with a state machine instance.</summary>
public interface IStateMachineVariable
{
    /// <summary>
    /// The value of this variable.
    /// </summary>
    string? Value { get; set; }

    /// <summary>
    /// The name of this variable.
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// The name of the values type.
    /// </summary>
    string? TypeName { get; set; }
}
