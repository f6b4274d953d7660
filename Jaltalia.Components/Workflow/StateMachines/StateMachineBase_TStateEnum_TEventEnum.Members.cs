using Jaltalia.Gui;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.StateMachines.Internal;
using Jaltalia.Workflow.Tracking;
using Jaltalia.Workflow.Transitions;

namespace Jaltalia.Workflow.StateMachines;

public abstract partial class StateMachineBase<TStateEnum, TEventEnum>
{
    /// <summary>
    /// The persisted state; an instance without one stands in the initial state.
    /// </summary>
    public TStateEnum CurrentState
        => string.IsNullOrEmpty(Instance.CurrentStateName)
            ? this.GetInitialState()
            : (TStateEnum)Enum.Parse(typeof(TStateEnum), Instance.CurrentStateName);

    /// <summary>
    /// Leaves the current step, moves along the transition that the event triggers from the current
    /// state, enters the target step and follows auto transfers from there.
    /// </summary>
    public sealed override FireEventReply FireEvent(FireEventMessage eventMessage)
    {
        if (eventMessage == null)
            throw new ArgumentNullException(nameof(eventMessage));

        using (WaitCursorOperation.Create())
        {
            Instance.AcquireLock();
            EnsureStateChangeAllowed();

            TEventEnum eventId = eventMessage.GetEvent<TEventEnum>();
            TStateEnum stateBefore = CurrentState;
            var transition = Transitions.FirstOrDefault(item => IsTransitionResponsibleForEvent(item, eventId))
                ?? throw new WorkflowException(this, string.Format(WorkflowErrors.MissingTransition, stateBefore));

            try
            {
                currentEvent = eventMessage;
                if (eventMessage.PropertiesCore != null)
                    properties = eventMessage.PropertiesCore;

                var sourceStep = CurrentProcessStep;
                sourceStep.CheckPostconditions();
                sourceStep.BeforeExit();

                TStateEnum targetState = transition.CalculateTargetState();
                transition.OnTransfer();
                SetCurrentState(targetState);
                Track(string.Format(eventMessage.IsAutoTransferEvent ? WorkflowMessages.AutoEventFired : WorkflowMessages.EventFired, eventId, GetType().Name, targetState),
                      TrackingCategory.EventFired, eventId.ToString());

                EnterCurrentStep();
            }
            catch (Exception exception)
            {
                SetToFaulted(exception);
                throw;
            }
            finally
            {
                currentEvent = null;
            }

            OnFireEventFinished();
            TryAutoTransfer();

            return FireEventReply.Create(stateBefore, CurrentState, properties);
        }
    }

    /// <summary>
    /// Returns to an earlier state without a transition, enters its step again and lets the machine
    /// finish there when that step is final.
    /// </summary>
    public ContextPropertyContainer BackToState(TStateEnum targetState, ContextPropertyContainer propertyContainer)
    {
        using (WaitCursorOperation.Create())
        {
            try
            {
                Instance.AcquireLock();
                properties = propertyContainer;
                ExecutionState = ExecutionState.Running;
                Track(string.Format(WorkflowMessages.BackToStateCalled, GetType().Name, targetState), TrackingCategory.StateChanged);
                SetCurrentState(targetState);
                EnterCurrentStep();
            }
            catch (Exception exception)
            {
                SetToFaulted(exception);
                throw;
            }

            TryAutoTransfer();
            return Properties;
        }
    }

    private void EnterCurrentStep()
    {
        var targetStep = CurrentProcessStep;
        targetStep.CheckPreconditions();
        targetStep.OnEntry();
        TrySetFinished(false);
    }

    /// <summary>
    /// Stores the new state on the instance and in its history.
    /// </summary>
    private void SetCurrentState(TStateEnum state)
    {
        GetProcessStepFromState(state);

        string stateBefore = Instance.CurrentStateName;
        Instance.CurrentStateName = state.ToString();
        Instance.CreateHistoryEntry().StateName = state.ToString();
        Track(string.Format(WorkflowMessages.StateChanged, GetType().Name, stateBefore, state), TrackingCategory.StateChanged);
    }

    /// <summary>
    /// A finished machine or one that waits on a sub machine takes no events.
    /// </summary>
    private void EnsureStateChangeAllowed()
    {
        switch (ExecutionState)
        {
            case ExecutionState.Finished:
                throw new WorkflowException(this, WorkflowErrors.StateMachineIsFinished);
            case ExecutionState.RunningSubStateMachine:
                throw new WorkflowException(this, WorkflowErrors.SubStateMachineIsRunning);
        }
    }

    private IProcessStep GetProcessStepFromState(TStateEnum state)
    {
        if (!stateToProcessSteps.TryGetValue(state, out var processStep))
            throw new WorkflowException(this, string.Format(WorkflowErrors.MissingProcessStep, GetType().Name, state));

        return processStep;
    }
}
