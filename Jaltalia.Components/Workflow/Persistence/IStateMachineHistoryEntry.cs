using System;

namespace Jaltalia.Workflow.Persistence;

/// <summary>
/// An entry to a history of a state change of a state machine.
/// </summary>
public interface IStateMachineHistoryEntry
{
    /// <summary>
    /// The creation date of the history entry.
    /// </summary>
    DateTime CreationDate { get; }

    /// <summary>
    /// The new state name
    /// </summary>
    string StateName { get; set; }
}
