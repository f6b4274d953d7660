/*
 * Wraps a persisted state machine instance and forwards identity, version, execution state,
 * tracking and variable access to it, while derived generic state machines supply event handling,
 * process steps, properties and finish logic through the abstract members. A change of execution
 * state is tracked with the old and new values before the new value is stored, and setting the
 * current value again records nothing. Running sub state machines come from the configured
 * workflow provider and are turned into state machine objects by the factory one at a time as the
 * caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaltalia.Annotations;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.Tracking;

namespace Jaltalia.Workflow.StateMachines
{
    /// <summary>
    /// Base class for all state machines.
    /// Use only template <see cref="StateMachine{TStateEnum,TEventEnum}"/> to derive your own state machines, because this class is not intended as a base class for your own classes.
    /// </summary>
    public abstract partial class StateMachineBase : IStateMachine
    {
        // This is the stateMachine's "Instance" state which is persisted and
        // stays the same throughout the stateMachine's entire life.
        // _stateMachineInstance is created once only (in Initialize())
        // and never recreated so that we can store Transaction-related data in it
        private IStateMachineInstance? instance;

        public long Id => Instance.Id;
        public ExecutionState ExecutionState
        {
            get { return Instance.ExecutionState; }
            protected set
            {
                // Returning early on an unchanged value avoids writing a tracking entry for a
                // change that did not happen.
                if (Instance.ExecutionState == value)
                    return;

                // Tracking runs before the assignment, so Instance.ExecutionState still holds the
                // old value used as the second format argument.
                Track(string.Format(WorkflowMessages.ExecutionStateChanged, GetType().Name, Instance.ExecutionState, value), TrackingCategory.ExecutionStateChanged);
                Instance.ExecutionState = value;
            }
        }

        /// <summary>
        /// Public route to the execution state, whose property setter is protected; it goes through
        /// the same tracking path.
        /// </summary>
        public void SetExecutionState(ExecutionState targetState)
        {
            this.ExecutionState = targetState;
        }

        public abstract ContextPropertyContainer Properties { get; }
        public abstract IProcessStep CurrentProcessStep { get; }
        public string Version => Instance.Version;
        /// <summary>
        /// This is an iterator, so the provider is queried only when the caller starts enumerating,
        /// and each sub machine is resolved through the factory as it is reached.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IStateMachine> GetRunningSubStateMachines()
        {
            foreach (IStateMachineInstance subMachine in WorkflowConfiguration.Provider.GetRunningSubStateMachines(Instance))
            {
                yield return StateMachineFactory.Get(subMachine);
            }
        }

        [MayOmitBaseMethodCall]
        protected virtual void OnFireEventFinished()
        {
        }

        /// <summary>
        /// Reads the backing field directly, so it can be checked without going through Instance.
        /// </summary>
        internal bool WasInitialized => instance != null;

        /// <summary>
        /// Every entry made here is recorded with KindOfTracking.Automatic.
        /// </summary>
        internal void Track(string message, TrackingCategory trackingCategory, string info = null)
        {
            Instance.Track(message, KindOfTracking.Automatic, trackingCategory, info);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void SubStateMachineFinished(bool isForced);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract void TryAutoTransfer();

        public abstract Type EventType { get; }

        public abstract Type StateType { get; }

        public abstract void ForceFinish();

        public TValue GetVariable<TValue>(Enum variableName)
        {
            return Instance.GetVariable<TValue>(variableName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetVariable(string variableName)
        {
            return Instance.GetVariable(variableName);
        }

        public void SetVariable<TValue>(Enum variableName, TValue value)
        {
            Instance.SetVariable(variableName, value);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetVariable(string variableName, string value, string valueTypeName)
        {
            Instance.SetVariable(variableName, value, valueTypeName);
        }

        public abstract FireEventMessage? CurrentEvent { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract FireEventReply FireEvent(FireEventMessage eventMessage);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public abstract bool IsEventAllowed(FireEventMessage eventMessage);

        internal abstract bool IsStateDefined(string stateName);
    }
}
