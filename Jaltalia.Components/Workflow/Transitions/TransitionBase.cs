using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Annotations;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Transitions
{
    /// <summary>
    /// Base class for all transitions.
    /// </summary>
    /// <typeparam name="TStateEnum">The state enum of the state machine.</typeparam>
    /// <typeparam name="TEventEnum">The event enum of the state machine.</typeparam>
    /// <seealso cref="T:Jaltalia.Workflow.Transitions.ITransition" />
    public abstract class TransitionBase<TStateEnum, TEventEnum> : ITransition<TStateEnum, TEventEnum>
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        protected abstract TStateEnum CalculateTargetStateCore();

        protected IStateMachine<TStateEnum, TEventEnum> StateMachine { get; }

        /// <summary>
        /// Needs at least one possible target state; a null or empty list throws
        /// ArgumentNullException before any property is set.
        /// </summary>
        protected TransitionBase(IStateMachine<TStateEnum, TEventEnum> stateMachine, TStateEnum sourceState, TEventEnum triggeredByEvent, params TStateEnum[] possibleTargetStates)
        {
            if (possibleTargetStates.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(possibleTargetStates));
            }

            // The machine is checked after the target states, so with both missing the exception
            // names possibleTargetStates.
            StateMachine = stateMachine ?? throw new ArgumentNullException(nameof(stateMachine));
            SourceState = sourceState;
            PossibleTargetStates = possibleTargetStates;
            TriggeredByEvent = triggeredByEvent;
        }

        /// <summary>
        /// The name of the transition class, as the graph labels it.
        /// </summary>
        public virtual string Name => GetType().Name.Split('`')[0];

        /// <summary>
        /// Calculates the target state and rejects one that is not among the possible target states.
        /// </summary>
        public TStateEnum CalculateTargetState()
        {
            TStateEnum targetState = CalculateTargetStateCore();
            if (!PossibleTargetStates.Contains(targetState))
                throw new WorkflowException(StateMachine, string.Format(WorkflowErrors.InvalidTargetState, targetState, Name, SourceStateName, string.Join(", ", PossibleTargetStateNames)));

            return targetState;
        }

        public TStateEnum SourceState { get; }
        public TEventEnum TriggeredByEvent { get; }

        /// <summary>
        /// Gets the name of the event, which triggers this transition.
        /// </summary>
        public string EventName => TriggeredByEvent.ToString();
        /// <summary>
        /// Holds the caller's array as is, so its order decides which state the fixed transitions
        /// return first.
        /// </summary>
        public ICollection<TStateEnum> PossibleTargetStates { get; }

        /// <summary>
        /// Method, which is executed after all substates of a transition are processed, but before the current process step is exited.
        /// </summary>
        /// <remarks>You should not call the OnTransfer method of the base class, when it's overridden because it is empty and the call would have no effect.</remarks>
        [MayOmitBaseMethodCall]
        public virtual void OnTransfer()
        {
            //By default nothing is done on transfere
        }

        /// <summary>
        /// Gets the name of the source state of this transition.
        /// </summary>
        public string SourceStateName => SourceState.ToString();
        /// <summary>
        /// Gets an enumeration of names of possible target states.
        /// </summary>
        public IEnumerable<string> PossibleTargetStateNames => PossibleTargetStates.Select(state => state.ToString());

        /// <summary>
        /// Gets the additional condition for a specific target state, which must be evaluated by the workflow server in addition to the standard condition evaluation rules of the event, source state and target state (e.g. to support dynamic target states).
        /// </summary>
        /// <param name="targetStateName">Name of the target state to request the condition.</param>
        /// <returns>
        /// Null or an empty string, if this state condition shouldn't be applied on top.
        /// Otherwise a custom boolean condition in form of xRegex.
        /// </returns>
        public string GetTargetStateCondition(string targetStateName) => GetTargetStateCondition((TStateEnum)Enum.Parse(typeof(TStateEnum), targetStateName));

        /// <summary>
        /// Returns an empty string by default, meaning no extra condition applies on top of the
        /// standard rules.
        /// </summary>
        protected virtual string GetTargetStateCondition(TStateEnum targetState) => string.Empty;

        /// <summary>
        /// Gets a variable, which is scoped to the statemachine (<seealso cref="StateMachines.IStateMachine"/>).
        /// </summary>
        /// <typeparam name="TValue">The type of the returned variable.</typeparam>
        /// <param name="variableName">The enum member that determines the variable to get.</param>
        /// <returns>Returns the value of the variable and null, if the variable is not present in the state machine <seealso cref="P:Jaltalia.Workflow.StateMachines.IStateMachine.Properties" />.</returns>
        protected TValue GetVariable<TValue>(Enum variableName) => StateMachine.GetVariable<TValue>(variableName);
        /// <summary>
        /// Sets a variable, which is scoped to the statemachine (<seealso cref="StateMachines.IStateMachine"/>).
        /// </summary>
        /// <typeparam name="TValue">The type of the set variable.</typeparam>
        /// <param name="variableName">The enum member that determines the variable to set.</param>
        /// <param name="value">The value of the variable.</param>
        protected void SetVariable<TValue>(Enum variableName, TValue value) => StateMachine.SetVariable(variableName, value);

        //We use a getter only property (instead of a function) here, so it remains available in sub states and calls from somewhere else simply get an error because the property is not accessible

        /// <summary>
        /// Gets a container to transfer additional data from one or multiple 
        /// </summary>
        /// <value>The properties, which are scoped to one complete request per service.</value>
        protected ContextPropertyContainer Properties => StateMachine.Properties;

        /// <summary>
        /// For example "Open (Submit) -&gt; [Review, Rejected]": the source state, then the event,
        /// then every possible target state.
        /// </summary>
        public override string ToString() => $"{SourceStateName} ({TriggeredByEvent}) -> [{string.Join(", ", PossibleTargetStateNames)}]";
    }
}
