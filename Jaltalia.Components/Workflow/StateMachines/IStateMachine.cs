using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Jaltalia.ComponentModel;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.ProcessSteps;

namespace Jaltalia.Workflow.StateMachines;

/// <summary>
/// The current state of a <see cref="IStateMachine"/> instance
/// </summary>
public enum ExecutionState
{
    /// <summary>
    /// Not initialized.
    /// </summary>
    [EnumMember] None,
    /// <summary>
    /// Current State is not a final state (E.g. Start, End with action, ...)
    /// </summary>
    [EnumMember] Running,
    /// <summary>
    /// Running a sub <see cref="IStateMachine"/> instance
    /// </summary>
    [EnumMember] RunningSubStateMachine,
    /// <summary>
    /// An error occured
    /// </summary>
    [EnumMember] Faulted,
    /// <summary>
    /// In a final state or canceled
    /// </summary>
    [EnumMember] Finished
}

/// <summary>
/// Represents a state machine
/// </summary>
public interface IStateMachine
{
    /// <summary>
    /// Returns the stateMachineId (<see cref="IStateMachineInstance.Id"/>) of the running instance of this statemachine
    /// </summary>
    long Id { get; }

    /// <summary>
    /// Returns the current execution state of this statemachine
    /// </summary>
    ExecutionState ExecutionState { get; }

    /// <summary>
    /// Sets the <see cref="ExecutionState"/> of this state machine.
    /// </summary>
    /// <param name="targetState">The target state of this state machine.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    void SetExecutionState(ExecutionState targetState);

    /// <summary>
    /// Gets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    string Version { get; }

    /// <summary>
    /// Initializes this state machine.
    /// </summary>
    /// <param name="instance">The instance.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    void Initialize(IStateMachineInstance instance);

    /// <summary>
    /// Contains the actual instance values of this state machine.
    /// </summary>
    /// <value>
    /// The instance.
    /// </value>
    IStateMachineInstance Instance { get; }

    /// <summary>
    /// What to do, when the current(last) sub state machine of this state machine finished.
    /// </summary>
    /// <param name="isForced">if set to <c>true</c> was the sub state machine forced to finish.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    void SubStateMachineFinished(bool isForced);

    /// <summary>
    /// Gets the running sub state machines.
    /// </summary>
    IEnumerable<IStateMachine> GetRunningSubStateMachines();

    /// <summary>
    /// Gets the current process step.
    /// </summary>
    /// <value>
    /// The current process step.
    /// </value>
    IProcessStep CurrentProcessStep { get; }

    /// <summary>
    /// Tries the automatic transfer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    void TryAutoTransfer();

    /// <summary>
    /// Gets the type of the event.
    /// </summary>
    /// <value>
    /// The type of the event.
    /// </value>
    Type EventType { get; }

    /// <summary>
    /// Gets the type of the state.
    /// </summary>
    /// <value>
    /// The type of the state.
    /// </value>
    Type StateType { get; }

    /// <summary>
    /// Returns a strongly typed value of this statemachines variable identified by <see cref="Enum"/> variableName.
    /// Converts a db string or db blob to given type value.
    /// </summary>
    /// <typeparam name="TValue">The expected type of the value.</typeparam>
    /// <param name="variableName">Name of the variable.</param>
    /// <returns>
    /// Doesn't return null. Will throw a InvalidOperationException if the value was not assigned before.
    /// </returns>
    /// <example>
    /// if the variable value was assigned before (using <c>SetVariable</c>, <c>SetFileVariable</c>)
    /// <code>
    /// var xmlDocument = GetVariable&lt;XmlDocument&gt;(StmVariable.ValidatedXmlDocument);
    /// var stream = GetVariable&lt;Stream&gt;(StmVariable.FileToTransfer);
    /// var myCustomer = GetVariable&lt;MyCustomerType&gt;(MyStmVariableNames.Customer);
    /// var currentInvoiceId = GetVariable&lt;int&gt;(MyStmVariableNames.InvoiceId);
    /// </code>
    /// otherways throws a InvalidOperationException ("Variable {variableName} is not set.")
    /// </example>
    TValue GetVariable<TValue>(Enum variableName);

    /// <summary>
    /// Sets the value of the given variable to the passed value.
    /// </summary>
    /// <typeparam name="TValue">The type of value to set.</typeparam>
    /// <param name="variableName">Name of the variable.</param>
    /// <param name="value">The value.</param>
    /// <example>
    /// <code>
    /// void OnEnter_OpenSlipPosition()
    /// {
    ///   var xmlDocument = GetVariable&lt;XmlDocument&gt;(StmVariable.ValidatedXmlDocument);
    ///   var orderId = xmlDocument.GetString("/idsInvoice");
    ///   var myCustomer = new MyCustomerType() { BirthDate = ..., Name = ..., OrderId = orderId }
    ///   var memoryStreamWithContent = new MemoryStream(...)
    ///   SetVariable(MyStmVariableNames.Customer, myCustomer);
    ///   SetFileVariable(StmVariable.FileToTransfer, memoryStreamWithContent);
    /// }
    /// </code>
    /// </example>
    void SetVariable<TValue>(Enum variableName, TValue value);

    /// <summary>
    /// Gets the variable.
    /// </summary>
    /// <param name="variableName">Name of the variable.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    string? GetVariable(string variableName);

    /// <summary>
    /// Sets the variable.
    /// </summary>
    /// <param name="variableName">Name of the variable.</param>
    /// <param name="value">The value.</param>
    /// <param name="valueTypeName">The type of the value.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    void SetVariable(string variableName, string? value, string? valueTypeName);

    /// <summary>
    /// Force the current State Machine to finish and to bring it to the last
    /// State ("Automaton.Exit")
    /// </summary>
    void ForceFinish();

    /// <summary>
    /// A property container to store temporary values during processing.
    /// </summary>
    /// <value>
    /// The properties.
    /// </value>
    ContextPropertyContainer Properties { get; }

    /// <summary>
    /// The current event.
    /// </summary>
    FireEventMessage? CurrentEvent { get; }

    /// <summary>
    /// Fires the event.
    /// </summary>
    /// <param name="eventMessage">The event message.</param>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1030:Use events where appropriate")]
    FireEventReply FireEvent(FireEventMessage eventMessage);

    ///<summary>
    ///Tests if an event may be processed under current state conditions.
    ///</summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    bool IsEventAllowed(FireEventMessage eventMessage);
}
