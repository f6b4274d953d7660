/*
 * Generic core of a workflow state machine over a state enum and an event enum. Derived classes
 * register a step per state and the transitions in their constructor; once the machine is
 * initialized, every Add method throws. At run time an event is allowed only from the current
 * state, auto-transfer fires a configured transition's event, and reaching a final step reports to
 * a parent machine, which then resumes or finishes too. A failing forced finish marks the machine
 * Faulted and records the error before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.ProcessSteps.Internal;
using Jaltalia.Workflow.StateMachines.Internal;
using Jaltalia.Workflow.Tracking;
using Jaltalia.Workflow.Transitions;
using Jaltalia.Workflow.Transitions.Internal;

namespace Jaltalia.Workflow.StateMachines
{
    [DebuggerDisplay("{GetType().Name} {Id} (ExecutionState {ExecutionState}, CurrentState {CurrentState})")]
    public abstract partial class StateMachineBase<TStateEnum, TEventEnum>: StateMachineBase, IStateMachine<TStateEnum, TEventEnum>, IStateMachineInternal
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        /// <summary>
        /// Built in the constructor rather than as a field initializer because it needs this
        /// machine as the owner of the steps it creates.
        /// </summary>
        private readonly StateToProcessStepDictionary<TStateEnum> stateToProcessSteps;
        private readonly TransitionCollection<TStateEnum, TEventEnum> transitions = new TransitionCollection<TStateEnum, TEventEnum>();

        private ContextPropertyContainer properties;
        /// <summary>
        /// Created on first read of Properties; the field itself stays null until then.
        /// </summary>
        public sealed override ContextPropertyContainer Properties => LazyInitializer.EnsureInitialized(ref properties);

        protected StateMachineBase()
        {
            // The base constructor runs before the derived one, so the dictionary exists when the
            // derived constructor adds steps.
            stateToProcessSteps = new StateToProcessStepDictionary<TStateEnum>(this);
        }

        public IDictionary<TStateEnum, IProcessStep> StateToProcessSteps => stateToProcessSteps;

        public IEnumerable<ITransition<TStateEnum, TEventEnum>> Transitions => transitions;

        internal bool IsEventAllowed(TEventEnum eventId)
        {
            // The message carries no properties; only the event id matters for the check.
            return IsEventAllowed(FireEventMessage.Create(eventId, null));
        }

        public sealed override bool IsEventAllowed(FireEventMessage eventMessage)
        {
            if (eventMessage == null)
                throw new ArgumentNullException(nameof(eventMessage));
            TEventEnum eventId = eventMessage.GetEvent<TEventEnum>();
            // Example: if the only transition is A --Submit--> B, Submit is allowed while in A and
            // refused while in B.
            return Transitions.Any(transition => IsTransitionResponsibleForEvent(transition, eventId));
        }

        private FireEventMessage currentEvent;

        public override FireEventMessage CurrentEvent => currentEvent;

        internal void FireEvent(TEventEnum eventId)
        {
            FireEvent(FireEventMessage.Create(eventId, null));
        }

        /// <summary>
        /// Moves directly to the final state regardless of transitions, under the instance lock and
        /// a wait cursor.
        /// </summary>
        public override void ForceFinish()
        {
            using (WaitCursorOperation.Create())
            {
                try
                {
                    Instance.AcquireLock();
                    EnsureStateChangeAllowed();
                    ExecutionState = ExecutionState.Running;
                    Track(WorkflowMessages.ForceFinishedCalled, TrackingCategory.EventFired);
                    // GetFinalState selects by FinalProcessStepAttribute, the same marker
                    // TrySetFinished checks on the current step.
                    SetCurrentState(this.GetFinalState());
                    // true makes a parent machine force-finish as well when it is notified.
                    TrySetFinished(true);
                }
                catch (Exception exception)
                {
                    // Any failure, including from the lock or the state check, marks the machine
                    // Faulted before the original exception propagates.
                    SetToFaulted(exception);
                    throw;
                }
            }
        }

        private bool IsTransitionResponsibleForEvent(ITransition<TStateEnum, TEventEnum> transition, TEventEnum eventId)
        {
            if (transition.TriggeredByEvent.CompareTo(eventId) == 0)
            {
                // Matching the event alone is not enough; the transition must start in the current
                // state.
                return transition.SourceState.CompareTo(CurrentState) == 0;
            }
            return false;
        }

        private void TrySetFinished(bool isForced)
        {
            IProcessStep finalStep = CurrentProcessStep;
            // inherit: false means a subclass of a marked step class does not count as final,
            // matching the attribute's Inherited = false.
            if (!finalStep.GetType().IsDefined(typeof(FinalProcessStepAttribute), inherit: false))
            {
                return;
            }

            ExecutionState = ExecutionState.Finished;
            // Notifies the parent, if any, so it can leave RunningSubStateMachine and continue.
            Parent?.SubStateMachineFinished(isForced);
        }

        /// <summary>
        /// Resolved through StateMachineFactory from the instance's parent on every access; null
        /// for a top-level machine.
        /// </summary>
        private IStateMachine Parent
        {
            get
            {
                if (Instance.Parent is null)
                    return null;
                return StateMachineFactory.Get(Instance.Parent);
            }
        }

        private void EnsureManipulationAllowed()
        {
            // The step and transition tables may change only before initialization, which is why
            // every Add method calls this first.
            if (WasInitialized)
                throw new WorkflowException(this, WorkflowErrors.ManipulationNotAllowed);
        }

        private void SetToFaulted(Exception exception)
        {
            ExecutionState = ExecutionState.Faulted;
            // Records the exception text as the instance's last error, then tracks it under
            // ErrorOccurred with the exception's full type name.
            Instance.LastError = exception.ToString(recursive: true);
            Track(Instance.LastError, TrackingCategory.ErrorOccurred, exception.GetType().FullName);
        }

        /// <summary>
        /// Looked up from the current state on each access, so it follows state changes without a
        /// field of its own.
        /// </summary>
        public sealed override IProcessStep CurrentProcessStep => GetProcessStepFromState(CurrentState);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override void SubStateMachineFinished(bool isForced)
        {
            if (ExecutionState != ExecutionState.RunningSubStateMachine)
                throw new WorkflowException(this, WorkflowErrors.NoRunningSubStateMachine);
            ExecutionState = ExecutionState.Running;
            if (isForced)
            {
                ForceFinish();
                return;
            }
            TryAutoTransfer();
        }

        internal sealed override bool IsStateDefined(string stateName)
        {
            // Enum.IsDefined with a string matches member names case-sensitively.
            return Enum.IsDefined(typeof(TStateEnum), stateName);
        }

        public sealed override void Initialize(IStateMachineInstance instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));
            base.Initialize(instance);
            // Writes the current state's name to the instance right after base initialization.
            instance.CurrentStateName = CurrentState.ToString();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override void TryAutoTransfer()
        {
            // If state machine is running sub state machine (so it is waiting), we must not transfer as default
            if (ExecutionState == ExecutionState.RunningSubStateMachine)
                return;
            ITransition<TStateEnum, TEventEnum> autoTransferTransition;
            // Only a transition registered as auto-transfer from the current state is used;
            // without one the machine stays where it is.
            if (transitions.TryGetAutoTransferTransition(CurrentState, out autoTransferTransition))
            {
                // Reads the properties field, not the Properties accessor, so no container is
                // created here when none exists yet.
                var eventMessage = FireEventMessage.Create(autoTransferTransition.TriggeredByEvent, properties);
                eventMessage.IsAutoTransferEvent = true;
                FireEvent(eventMessage);
            }
        }

        public override Type EventType => typeof(TEventEnum);

        public override Type StateType => typeof(TStateEnum);

        // intended to be called in ctor
        protected void AddInitialStep(TStateEnum state)
        {
            EnsureManipulationAllowed();
            TrySetParent(stateToProcessSteps.AddInitialStep(state));
        }

        protected void AddDefaultStep(TStateEnum state)
        {
            EnsureManipulationAllowed();
            TrySetParent(stateToProcessSteps.AddDefaultStep(state));
        }

        /// <summary>
        /// Unlike the other step helpers, the caller supplies the step; it is added before being
        /// linked, so a duplicate state throws before any link is set.
        /// </summary>
        protected void AddCustomStep(TStateEnum state, IProcessStep customProcessStep)
        {
            EnsureManipulationAllowed();
            stateToProcessSteps.Add(state, customProcessStep);
            TrySetParent(customProcessStep);
        }

        protected void AddFinalStep(TStateEnum state)
        {
            EnsureManipulationAllowed();
            TrySetParent(stateToProcessSteps.AddFinalStep(state));
        }

        /// <summary>
        /// Only sub state machine steps need the link; CreateSubStateMachine throws when it is
        /// missing.
        /// </summary>
        private void TrySetParent(IProcessStep processStep)
        {
            if (processStep is ISubStateMachineProcessStep subStateMachineProcessStep)
                subStateMachineProcessStep.ParentStateMachine = this;
        }

        // intended to be called in ctor
        protected void AddCustomTransition(TransitionBase<TStateEnum, TEventEnum> customTransition)
        {
            EnsureManipulationAllowed();
            transitions.Add(customTransition);
        }

        /// <summary>
        /// Each transition helper goes through AddCustomTransition, so the initialization guard
        /// applies to all of them.
        /// </summary>
        protected void AddDefaultTransition(TStateEnum sourceState, TEventEnum triggeredByEvent, TStateEnum toState)
        {
            var transition = new DefaultTransition<TStateEnum, TEventEnum>(this, sourceState, triggeredByEvent, toState);
            AddCustomTransition(transition);
        }

        protected void AddAutoTransferTransition(TStateEnum sourceState, TEventEnum triggeredByEvent, TStateEnum toState)
        {
            var transition = new AutoTransferTransition<TStateEnum, TEventEnum>(this, sourceState, triggeredByEvent, toState);
            AddCustomTransition(transition);
        }

        protected void AddServiceTransition<TRequest>(TStateEnum sourceState, TEventEnum triggeredByEvent, params TStateEnum[] possibleTargetStates)
            where TRequest : CalculateTargetStateRequestBase<TRequest, TStateEnum>, new()
        {
            // Registers several possible targets; GetPredecessors and GetSuccessors treat each of
            // them as reachable.
            var transition = new ServiceTransition<TStateEnum, TEventEnum, TRequest>(this, sourceState, triggeredByEvent, possibleTargetStates);
            AddCustomTransition(transition);
        }

        /// <summary>
        /// Non-generic views of the steps and transitions for internal callers.
        /// </summary>
        IEnumerable<IProcessStep> IStateMachineInternal.ProcessSteps => StateToProcessSteps.Values;

        IEnumerable<ITransition> IStateMachineInternal.Transitions => Transitions;
    }
}
