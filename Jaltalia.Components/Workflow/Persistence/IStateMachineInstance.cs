using System.Collections.Generic;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Persistence;

/// <summary>
/// An instance of a state machine.
/// </summary>
public interface IStateMachineInstance
{
    /// <summary>
    /// Gets the unique Id.
    /// </summary>
    /// <value>
    /// The unique Id.
    /// </value>
    long Id { get; }

    /// <summary>
    /// The fully qualified name of the state machine type.
    /// </summary>
    string StateMachineTypeName { get; set; }

    /// <summary>
    /// The version of the state machine. This is a complete semantic version.
    /// </summary>
    string Version { get; set; }

    /// <summary>
    /// The execution state of this instance.
    /// </summary>
    ExecutionState ExecutionState { get; set; }

    /// <summary>
    /// The name of the current state.
    /// </summary>
    string CurrentStateName { get; set; }

    /// <summary>
    /// The last error.
    /// </summary>
    string? LastError { get; set; }

    /// <summary>
    /// The parent state machine instance.
    /// </summary>
    IStateMachineInstance? Parent { get; }

    /// <summary>
    /// Is this instance only to read the state.
    /// </summary>
    bool IsReadOnly { get; }

    /// <summary>
    /// Acquires the lock.
    /// </summary>
    void AcquireLock();

    /// <summary>
    /// All variables of this instance.
    /// </summary>
    IEnumerable<IStateMachineVariable> Variables { get; }

    /// <summary>
    /// Creates a new variable
    /// </summary>
    IStateMachineVariable CreateVariable();

    /// <summary>
    /// A list of all state history entrys since start.
    /// </summary>
    IEnumerable<IStateMachineHistoryEntry> History { get; }

    /// <summary>
    /// create a new history entry
    /// </summary>
    IStateMachineHistoryEntry CreateHistoryEntry();
}
