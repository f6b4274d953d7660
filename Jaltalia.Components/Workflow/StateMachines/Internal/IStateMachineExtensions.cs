/*
 * Graph queries over a state machine's states and transitions. GetInitialState and GetFinalState
 * hand the matching marker attribute to GetSingleState; GetPredecessors and GetSuccessors derive
 * neighbors from the transition list; Traverse walks the graph depth-first with either of them as
 * its neighbor function.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.Transitions;

namespace Jaltalia.Workflow.StateMachines.Internal
{
    internal static partial class IStateMachineExtensions
    {
        public static TStateEnum GetInitialState<TStateEnum, TEventEnum>(this IStateMachine<TStateEnum, TEventEnum> stateMachine)
            where TStateEnum : struct, Enum
            where TEventEnum : struct, Enum
        {
            return stateMachine.GetSingleState<InitialProcessStepAttribute, TStateEnum, TEventEnum>();
        }

        public static TStateEnum GetFinalState<TStateEnum, TEventEnum>(this IStateMachine<TStateEnum, TEventEnum> stateMachine)
            where TStateEnum : struct, Enum
            where TEventEnum : struct, Enum
        {
            return stateMachine.GetSingleState<FinalProcessStepAttribute, TStateEnum, TEventEnum>();
        }

        public static IEnumerable<TStateEnum> GetPredecessors<TStateEnum, TEventEnum>(this IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum state)
            where TStateEnum : struct, Enum
            where TEventEnum : struct, Enum
        {
            if (stateMachine == null)
                throw new ArgumentNullException(nameof(stateMachine));
            // A transition counts for each target it may reach, so a transition with several
            // possible targets makes its source a predecessor of each; Distinct drops repeats when
            // several events link the same pair of states.
            return stateMachine.Transitions
                .Where(transition => transition.PossibleTargetStates.Contains(state))
                .Select(transition => transition.SourceState)
                .Distinct();
        }

        public static IEnumerable<TStateEnum> GetSuccessors<TStateEnum, TEventEnum>(this IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum state)
            where TStateEnum : struct, Enum
            where TEventEnum : struct, Enum
        {
            if (stateMachine == null)
                throw new ArgumentNullException(nameof(stateMachine));
            // Enum CompareTo compares underlying values, so zero means the same member; all
            // possible targets of every matching transition are merged and de-duplicated.
            return stateMachine.Transitions
                .Where(transition => transition.SourceState.CompareTo(state) == 0)
                .SelectMany(transition => transition.PossibleTargetStates)
                .Distinct();
        }

        /// <summary>
        /// Recursive depth-first walk; traversedStates must not be null and ends up holding every
        /// visited state, the exit state included when reached, without going past it. Example:
        /// with A→B, B→A, B→C and exit C, starting at A adds A, then B; the step back to A fails
        /// Add and returns; C is added and stops, leaving {A, B, C}.
        /// </summary>
        public static void Traverse<TStateEnum, TEventEnum>(this IStateMachine<TStateEnum, TEventEnum> stateMachine, Func<IStateMachine<TStateEnum, TEventEnum>, TStateEnum, IEnumerable<TStateEnum>> getNextStates, TStateEnum currentState, TStateEnum exitState, HashSet<TStateEnum> traversedStates)
            where TStateEnum : struct, Enum
            where TEventEnum : struct, Enum
        {
            if (!traversedStates.Add(currentState))
                return; // We reached a already traversed state or the traversal state itself
            if (currentState.CompareTo(exitState) == 0)
                return; // We reached the exit state
            // The function decides direction: GetSuccessors walks forward, GetPredecessors walks
            // backward.
            var successors = getNextStates(stateMachine, currentState);
            foreach (var successor in successors)
            {
                stateMachine.Traverse(getNextStates, successor, exitState, traversedStates);
            }
        }
    }
}
