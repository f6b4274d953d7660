using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps.Internal;

/// <summary>
/// ProcessSteps that are implemented using another state machine.
/// </summary>
public interface ISubStateMachineProcessStep
{
    /// <summary>
    /// The parent machine this sub state machine was started from.
    /// </summary>
    IStateMachine? ParentStateMachine { get; set; }

    /// <summary>
    /// Creates a sub state machine instance.
    /// </summary>
    IStateMachine CreateSubStateMachineInstance();
}
