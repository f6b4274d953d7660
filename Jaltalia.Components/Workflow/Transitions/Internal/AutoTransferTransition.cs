/*
 * Auto transfer transition whose target state is the one state passed to its constructor, so it
 * never has to compute a target.
 */
using System;
using System.Linq;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Transitions.Internal
{
    [AutoTransferTransition]
    internal sealed class AutoTransferTransition<TStateEnum, TEventEnum> : TransitionBase<TStateEnum, TEventEnum>
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        internal AutoTransferTransition(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum sourceState, TEventEnum triggeredByEvent, TStateEnum targetState) : base(stateMachine, sourceState, triggeredByEvent, targetState)
        {
        }

        protected sealed override TStateEnum CalculateTargetStateCore()
        {
            // The constructor passes a single target state, and the base constructor rejects an
            // empty list, so First always returns it.
            return PossibleTargetStates.First();
        }
    }
}
