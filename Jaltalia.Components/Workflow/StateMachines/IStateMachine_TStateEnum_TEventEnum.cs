using System;
using System.Collections.Generic;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.Transitions;

namespace Jaltalia.Workflow.StateMachines;

/// <summary>
/// Defines a State Machine with its inner structure.
/// </summary>
/// <typeparam name="TStateEnum">Enumeration of all states of the State Machine.</typeparam>
/// <typeparam name="TEventEnum">Enumeration of all events</typeparam>
public interface IStateMachine<TStateEnum, TEventEnum> : IStateMachine
    where TStateEnum : struct, Enum
    where TEventEnum : struct, Enum
{
    /// <summary>
    /// Maps the states of this state machine to their process steps.
    /// </summary>
    IDictionary<TStateEnum, IProcessStep> StateToProcessSteps { get; }

    /// <summary>
    /// Gets transitions of this state machine.
    /// </summary>
    IEnumerable<ITransition<TStateEnum, TEventEnum>> Transitions { get; }

    /// <summary>
    /// Returns to the state and allways finish this machine
    /// </summary>
    /// <param name="targetState">Target state to return to</param>
    /// <param name="propertyContainer">Additional properties</param>
    /// <returns>List of properties set while this method runs.</returns>
    ContextPropertyContainer BackToState(TStateEnum targetState, ContextPropertyContainer propertyContainer);
}
