using System.Collections.Generic;

namespace Jaltalia.Workflow.Transitions;

///<summary>Represents a transition.</summary>
public interface ITransition
{
    /// <summary>
    /// The name of this transition.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Will be called before the next state is entered.
    /// </summary>
    void OnTransfer();

    /// <summary>
    ///  The name of the source state.
    /// </summary>
    string SourceStateName { get; }

    /// <summary>
    /// The name of the event name that is triggered.
    /// </summary>
    string EventName { get; }

    /// <summary>
    /// A list of all possible target states (including the other target state).
    /// </summary>
    IEnumerable<string> PossibleTargetStateNames { get; }

    /// <summary>
    /// The condition of a target state.
    /// </summary>
    /// <param name="targetStateName">Name of the target state.</param>
    string GetTargetStateCondition(string targetStateName);
}
