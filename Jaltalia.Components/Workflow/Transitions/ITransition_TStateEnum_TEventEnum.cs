using System;
using System.Collections.Generic;

namespace Jaltalia.Workflow.Transitions;

///<summary>Represents a transition.</summary>
/// <typeparam name="TStateEnum">Enumeration of all states of the state machine.</typeparam>
/// <typeparam name="TEventEnum">Enumeration of all events.</typeparam>
public interface ITransition<TStateEnum, TEventEnum> : ITransition
    where TStateEnum : struct, Enum
    where TEventEnum : struct, Enum
{
    /// <summary>
    /// Source State.
    /// </summary>
    TStateEnum SourceState { get; }

    /// <summary>
    /// Event that is triggered.
    /// </summary>
    TEventEnum TriggeredByEvent { get; }

    /// <summary>
    /// A list of all possible target states (including the other target state).
    /// </summary>
    ICollection<TStateEnum> PossibleTargetStates { get; }

    /// <summary>
    /// Method to calculate the target state, to which the transition will cause.
    /// </summary>
    /// <returns>The target state enumeration value.</returns>
    /// <remarks>
    /// By default this method should return <code>targetState</code> default value(the first value of the target enum).
    /// </remarks>
    TStateEnum CalculateTargetState();
}
