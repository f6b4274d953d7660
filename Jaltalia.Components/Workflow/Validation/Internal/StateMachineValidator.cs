/*
 * Checks a state machine's structure. The initial state may have no predecessors and the final
 * state no successors, no state may have ambiguous events, every state must be reachable from the
 * initial state and able to reach the final one, and every state must be defined. Each state may
 * hold at most one auto transfer transition, which must be its only transition. Finally, each
 * concrete type of the final process step goes through the before-exit check. The checks run one
 * after another in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.ProcessSteps.Internal;
using Jaltalia.Workflow.StateMachines;
using Jaltalia.Workflow.StateMachines.Internal;
using Jaltalia.Workflow.Transitions;

namespace Jaltalia.Workflow.Validation.Internal
{
    internal sealed partial class StateMachineValidator<TStateEnum, TEventEnum> : IStateMachineValidator where TStateEnum : struct, Enum where TEventEnum : struct, Enum
    {
        public void Validate(IStateMachine stateMachine)
        {
            // This cast throws InvalidCastException for a machine whose state and event enums
            // differ from this validator's type arguments.
            Validate((IStateMachine<TStateEnum, TEventEnum>)stateMachine);
        }

        private static void Validate(IStateMachine<TStateEnum, TEventEnum> stateMachine)
        {
            if (stateMachine == null)
            {
                throw new ArgumentNullException(nameof(stateMachine));
            }

            TStateEnum initialState = stateMachine.GetInitialState();
            TStateEnum finalState = stateMachine.GetFinalState();

            EnsureNoPredecessors(stateMachine, initialState);
            EnsureNoSuccessors(stateMachine, finalState);

            EnsureNoAmbiguousEvents(stateMachine);

            // The same walk runs twice, forward over successors from the initial state and
            // backward over predecessors from the final state. The lambdas ignore their machine
            // argument and use the captured stateMachine.
            EnsureAllStatesAreReachable(stateMachine, initialState, finalState, (currentStateMachine, currentState) => stateMachine.GetSuccessors(currentState), WorkflowErrors.NotReachableFromInitialState);
            EnsureAllStatesAreReachable(stateMachine, finalState, initialState, (currentStateMachine, currentState) => stateMachine.GetPredecessors(currentState), WorkflowErrors.FinalStateNotReachable);

            EnsureAllStatesDefined(stateMachine);

            EnsureAtMostOneAutoTransferTransitionByState(stateMachine);
            EnsureAutoTransferTransitionIsOnlyTransitionOnState(stateMachine, finalState);

            EnsureNoBeforeExitOnFinalSteps(stateMachine, finalState);
        }

        private static void EnsureNoBeforeExitOnFinalSteps(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum finalState)
        {
            // Indexing the map assumes the final state has a process step registered.
            Type finalProcessStepType = stateMachine.StateToProcessSteps[finalState].GetType();

            if (!typeof(ProcessStepBase).IsAssignableFrom(finalProcessStepType) || finalProcessStepType == typeof(FinalProcessStep))
            {
                return; //We only care about ProcessSteps that derive from ProcessStepBase and not FinalProcessStep
            }

            // Walks up from the step type to just below ProcessStepBase. For example, for Step :
            // MyBase : ProcessStepBase it checks Step, and MyBase too if MyBase is not abstract.
            while (finalProcessStepType != null && finalProcessStepType != typeof(ProcessStepBase))
            {
                if (!finalProcessStepType.IsAbstract)
                {
                    EnsureNoBeforeExitOverride(finalProcessStepType);
                }

                finalProcessStepType = finalProcessStepType.BaseType;
            }
        }

        /// <summary>
        /// For example, two transitions from the same state on the same event form one group of
        /// two, while events with a single transition are left out.
        /// </summary>
        private static IEnumerable<IGrouping<TEventEnum, ITransition<TStateEnum, TEventEnum>>> GetTransitionsWithSameEvent(IGrouping<TStateEnum, ITransition<TStateEnum, TEventEnum>> transitionsWithSameState)
        {
            return transitionsWithSameState.GroupBy(transition => transition.TriggeredByEvent)
                                           .Where(eventGroup => eventGroup.Count() > 1);
        }
    }
}
