/*
 * Plain transition whose target is fixed: the one state given to the constructor is also its only
 * possible target.
 */
using System;
using System.Linq;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Transitions.Internal
{
    internal sealed class DefaultTransition<TStateEnum, TEventEnum> : TransitionBase<TStateEnum, TEventEnum>
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        internal DefaultTransition(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum sourceState, TEventEnum triggeredByEvent, TStateEnum targetState) : base(stateMachine, sourceState, triggeredByEvent, targetState)
        {
        }

        protected sealed override TStateEnum CalculateTargetStateCore()
        {
            // The base constructor rejects an empty target list, so First always finds the single
            // state passed in.
            return PossibleTargetStates.First();
        }
    }
}
