using System;
using System.Runtime.Serialization;
using Jaltalia.Messaging;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Transitions
{
    [DataContract(Namespace = "http://jaltalia.example/Workflow")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "KR1025:Request and Reply must match with DataContractAttribute")]
    public abstract class CalculateTargetStateRequestBase<TRequest, TStateEnum> : RequestBase<TRequest, TStateEnum>
        where TRequest : CalculateTargetStateRequestBase<TRequest, TStateEnum>
        where TStateEnum : struct, Enum
    {
        /// <summary>
        /// Held only locally; it has no DataMember, so it is not serialized, and only
        /// StateMachineId crosses the wire.
        /// </summary>
        private IStateMachine stateMachine;

        /// <summary>
        /// Required on the wire but nullable, so a request without a machine still serializes with
        /// a null id.
        /// </summary>
        [DataMember(IsRequired = true)]
        public long? StateMachineId { get; set; }
        
        [DataMember(IsRequired = true)]
        public TStateEnum? SourceState { get; set; }

        /// <summary>
        /// The state machine to request the target state for.
        /// </summary>
        // Muss auf der Serverseite ausgelassen werden
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Jaltalia", "KR1019:PropertiesOfDataContractsShouldBeDataMembers", Justification = "ABe: Ist nicht serialisierbar, aber bei lokaler Ausführung sehr hilfreich.")]
        public IStateMachine StateMachine
        {
            get
            {
                return stateMachine;
            }
            // Keeps StateMachineId in step with the machine: null clears the id, any other machine
            // copies its Id.
            set
            {
                // Assigning the same reference again does nothing, so the id is not read again.
                if (value == stateMachine)
                {
                    return;
                }
                stateMachine = value;

                if (stateMachine == null)
                {
                    StateMachineId = null;
                    return;
                }
                StateMachineId = stateMachine.Id;
            }
        }

        /// <summary>
        /// Gets an additional condition for a specific target state, which must be evaluated by the workflow server in addition to the standard condition evaluation rules of the event, source state and target state (e.g. to support dynamic target states).
        /// </summary>
        /// <param name="targetState">The target state to request the condition.</param>
        /// <returns>
        /// Null or an empty string, if this state condition shouldn't be applied on top.
        /// Otherwise a custom boolean condition in form of xRegex.
        /// </returns>
        protected internal virtual string GetTargetStateCondition(TStateEnum targetState) => string.Empty;
    }
}
