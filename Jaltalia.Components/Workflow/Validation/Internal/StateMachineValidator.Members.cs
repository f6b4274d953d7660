/*
 * Structural checks on a state machine definition. Each check is a static method that throws a
 * WorkflowException, naming the first offending state in a WorkflowErrors format string. They
 * examine the graph of transitions between states (predecessors, successors, reachability, events
 * and auto transfers per source state) and the map from states to process steps, in which every
 * state a transition names must have an entry.
 */
using System.Reflection;
using Jaltalia.Workflow.StateMachines;
using Jaltalia.Workflow.StateMachines.Internal;
using Jaltalia.Workflow.Transitions;
using Jaltalia.Workflow.Transitions.Internal;

namespace Jaltalia.Workflow.Validation.Internal;

internal sealed partial class StateMachineValidator<TStateEnum, TEventEnum>
{
    /// <summary>
    /// Any predecessor at all of the initial state fails.
    /// </summary>
    private static void EnsureNoPredecessors(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum initialState)
    {
        if (stateMachine.GetPredecessors(initialState).Any())
            throw new WorkflowException(stateMachine, string.Format(WorkflowErrors.NoPredecessorsAllowed, initialState));
    }

    /// <summary>
    /// Any successor at all of the final state fails.
    /// </summary>
    private static void EnsureNoSuccessors(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum finalState)
    {
        if (stateMachine.GetSuccessors(finalState).Any())
            throw new WorkflowException(stateMachine, string.Format(WorkflowErrors.NoSuccessorsAllowed, finalState));
    }

    private static void EnsureNoAmbiguousEvents(IStateMachine<TStateEnum, TEventEnum> stateMachine)
    {
        // Transitions are grouped by source state, and GetTransitionsWithSameEvent yields the
        // offending entries of each group; only the first one is reported, and its Key fills the
        // message.
        var ambiguous = stateMachine.Transitions.GroupBy(transition => transition.SourceState)
                                    .SelectMany(GetTransitionsWithSameEvent)
                                    .FirstOrDefault();
        if (ambiguous != null)
            throw new WorkflowException(stateMachine, string.Format(WorkflowErrors.AmbiguousEvent, ambiguous.Key));
    }

    /// <summary>
    /// Walks from <paramref name="startState"/> with <paramref name="getNextStates"/>; every state with a
    /// process step must be met on the way.
    /// </summary>
    private static void EnsureAllStatesAreReachable(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum startState, TStateEnum exitState,
                                                    Func<IStateMachine<TStateEnum, TEventEnum>, TStateEnum, IEnumerable<TStateEnum>> getNextStates, string errorMessage)
    {
        // Traverse fills this set, and the set is then checked against the keys of the
        // state-to-step map. Example: steps exist for A, B and C, and getNextStates yields B from
        // A and nothing from B; a walk from A then misses C and throws with C.
        var traversedStates = new HashSet<TStateEnum>();
        stateMachine.Traverse(getNextStates, startState, exitState, traversedStates);

        foreach (var state in stateMachine.StateToProcessSteps.Keys)
        {
            if (!traversedStates.Contains(state))
                throw new WorkflowException(stateMachine, string.Format(errorMessage, state));
        }
    }

    /// <summary>
    /// Every state named by a transition needs a process step.
    /// </summary>
    private static void EnsureAllStatesDefined(IStateMachine<TStateEnum, TEventEnum> stateMachine)
    {
        // An empty map is reported on its own, before any transition is examined.
        if (stateMachine.StateToProcessSteps.Count == 0)
            throw new WorkflowException(stateMachine, WorkflowErrors.StatesNotDefined);

        // Gathers the source and every possible target of each transition. Example: a transition
        // from A to B or C, with no step for C, reports C; only the first missing state is named.
        var missingStates = stateMachine.Transitions
                                        .SelectMany(transition => transition.PossibleTargetStates.Concat(new[] { transition.SourceState }))
                                        .Where(state => !stateMachine.StateToProcessSteps.ContainsKey(state))
                                        .ToList();
        if (missingStates.Count > 0)
            throw new WorkflowException(stateMachine, string.Format(WorkflowErrors.MissingState, missingStates[0]));
    }

    private static void EnsureAtMostOneAutoTransferTransitionByState(IStateMachine<TStateEnum, TEventEnum> stateMachine)
    {
        // Only auto transfer transitions are grouped here, so a source state with two of them
        // fails no matter how many ordinary transitions it has.
        var state = stateMachine.Transitions.Where(TransitionExtensions.IsAutoTransferTransition)
                                .GroupBy(transition => transition.SourceState)
                                .FirstOrDefault(group => group.Count() > 1);
        if (state != null)
            throw new WorkflowException(stateMachine, string.Format(WorkflowErrors.AutoTransitionMustBeOnlyOne, state.Key));
    }

    private static void EnsureAutoTransferTransitionIsOnlyTransitionOnState(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum finalState)
    {
        // All transitions are grouped by source state, leaving out the final state; a group of
        // more than one transition that includes an auto transfer fails. Example: a state S with
        // one auto transfer and one event transition fails, while S with a single auto transfer
        // passes.
        var state = stateMachine.Transitions.GroupBy(transition => transition.SourceState)
                                .Where(group => group.Key.CompareTo(finalState) != 0)
                                .FirstOrDefault(group => group.Count() > 1 && group.Any(TransitionExtensions.IsAutoTransferTransition));
        if (state != null)
            throw new WorkflowException(stateMachine, string.Format(WorkflowErrors.AutoTransitionMustBeOnlyOne, state.Key));
    }

    private static void EnsureNoBeforeExitOverride(Type processStepType)
    {
        // DeclaredOnly with Public and Instance finds a public parameterless BeforeExit only when
        // the step class declares it itself, an override included; one inherited from a base step
        // is not found.
        if (processStepType.GetMethod(nameof(ProcessSteps.IProcessStep.BeforeExit), BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
            throw new WorkflowException(WorkflowErrors.BeforeExitOnFinalStepsNotAllowed);
    }
}
