using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps;

/// <summary>
/// A process step describes actions, that are processed in a specific state.
/// </summary>
public interface IProcessStep
{
    /// <summary>
    /// Gets the state machine that's the parent of this process step.
    /// </summary>
    /// <value>
    /// The state machine that's the parent of this process step.
    /// </value>
    IStateMachine StateMachine { get; }

    /// <summary>
    /// The name of the custom process step is used to create the control flow diagram.
    /// The name will also be displayed in the runtime environment.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Checks the preconditions.
    /// </summary>
    void CheckPreconditions();

    /// <summary>
    /// Called when the state is entered.
    /// </summary>
    void OnEntry();

    /// <summary>
    /// Checks the postconditions.
    /// </summary>
    void CheckPostconditions();

    /// <summary>
    /// Called before leaving the state.
    /// </summary>
    void BeforeExit();
}
