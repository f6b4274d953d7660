/*
 * Carries the outcome of an externally executed task back to a workflow as a data contract: error
 * code and message, a workflow-failure flag, two dictionaries of variable values and an optional
 * new lock duration. Members left at their default value are omitted when serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Jaltalia.Internal;

namespace Jaltalia.Workflow.Messaging
{
    [DataContract(Namespace = "http://jaltalia.com/Workflow/Messaging")]
    [KnownType(nameof(GetKnownTypes))]
    public sealed class ExternalTaskReply
    {
        [DataMember(EmitDefaultValue = false)]
        public string ErrorCode { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public string ErrorMessage { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public bool IsWorkflowFailure { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public IDictionary<string, IVariableValueDto> Variables { get; private set; } = new Dictionary<string, IVariableValueDto>();

        [DataMember(EmitDefaultValue = false)]
        public IDictionary<string, IVariableValueDto> LocalVariables { get; private set; } = new Dictionary<string, IVariableValueDto>();

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? NewLockDuration { get; set; }

        private static IEnumerable<Type> GetKnownTypes() => InterfaceImplementationInspector<IVariableValueDto>.Instance.ImplementationTypes;
    }
}
