using System.Collections.Generic;

namespace Jaltalia.Workflow.Persistence;

/// <summary>
/// Defines methods for storing state machines and retrieving state machines stored inside the provided database.
/// </summary>
public interface IStateMachineInstanceProvider
{
    /// <summary>
    /// Registers a new sub state machine instance using a master state machine.
    /// </summary>
    /// <param name="masterStateMachine">the master state machine.</param>
    IStateMachineInstance NewSubStateMachineInstance(IStateMachineInstance masterStateMachine);

    /// <summary>
    /// Gets the running sub state machines for a master state machine.
    /// </summary>
    /// <param name="masterStateMachine">The master state machine.</param>
    /// <returns>A collection of state machines.</returns>
    IEnumerable<IStateMachineInstance> GetRunningSubStateMachines(
        IStateMachineInstance masterStateMachine);
}
