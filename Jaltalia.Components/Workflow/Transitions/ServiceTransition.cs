/*
 * Transition whose target state is computed by synchronously executing a request of type TRequest,
 * chosen among the possible target states passed in. The base class then checks that the returned
 * state is one of them.
 */
using System;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Transitions
{
    internal sealed class ServiceTransition<TStateEnum, TEventEnum, TRequest> : TransitionBase<TStateEnum, TEventEnum>
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
        where TRequest : CalculateTargetStateRequestBase<TRequest, TStateEnum>, new()
    {
        internal ServiceTransition(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum sourceState, TEventEnum triggeredByEvent, params TStateEnum[] possibleTargetStates) : base(stateMachine, sourceState, triggeredByEvent, possibleTargetStates)
        {
        }

        protected sealed override TStateEnum CalculateTargetStateCore()
        {
            // A new request is built for every calculation. Setting StateMachine also fills in
            // StateMachineId, so the request carries the machine, its id and the source state.
            TRequest request = new();
            request.StateMachine = StateMachine;
            request.SourceState = SourceState;

            return request.ExecuteSync();
        }

        protected sealed override string GetTargetStateCondition(TStateEnum targetState)
        {
            // The request used here gets no state machine or source state, so its condition can
            // only depend on the target state.
            TRequest request = new();
            return request.GetTargetStateCondition(targetState);
        }
    }
}
