/*
 * Picks out the one state of a state machine whose process step class carries a given attribute,
 * by scanning the map from states to steps.
 */
namespace Jaltalia.Workflow.StateMachines.Internal;

internal static partial class IStateMachineExtensions
{
    /// <summary>
    /// Returns the one state whose process step class itself carries TAttribute.
    /// </summary>
    public static TStateEnum GetSingleState<TAttribute, TStateEnum, TEventEnum>(this IStateMachine<TStateEnum, TEventEnum> stateMachine)
        where TAttribute : Attribute
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        if (stateMachine == null)
            throw new ArgumentNullException(nameof(stateMachine));

        // Because inherit is false, an attribute on a base class of the step does not count.
        var states = stateMachine.StateToProcessSteps
            .Where(entry => entry.Value.GetType().IsDefined(typeof(TAttribute), false))
            .Select(entry => entry.Key)
            .ToList();
        if (states.Count == 0)
            throw new WorkflowException(stateMachine, WorkflowErrors.StatesNotDefined);

        // No match throws a WorkflowException above; more than one match makes Single throw
        // InvalidOperationException.
        return states.Single();
    }
}
