/*
 * Base for workflow requests that carry an external task's id, worker id, business key, process
 * variables and extension properties, and that return an ExternalTaskReply. Variables and
 * extension properties are assigned only through the IExternalTaskRequestBase interface and are
 * exposed publicly as read-only. Private dictionary copies of them are the data members that
 * actually get serialized. ExecuteLocalAsync routes local execution through the service monitor,
 * which calls back into the synchronous request execution.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Jaltalia.Internal;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Jaltalia.Workflow.Messaging
{
	/// <summary>
	/// Basisklasse für Requests zur Kommunikation mit dem Workflow-System.
	/// </summary>
	/// <typeparam name="TRequest">Redundant</typeparam>
	[DataContract(Namespace = Jaltalia.Messaging.Workflow.MessagingContract.Namespace)]
	[KnownType(nameof(GetKnownTypes))]
	public abstract class ExternalTaskRequestBase<TRequest> : RequestBase<TRequest, ExternalTaskReply>, IExternalTaskRequestBase
		where TRequest : ExternalTaskRequestBase<TRequest>
	{
		/// <summary>
		/// Id des externen Tasks
		/// </summary>
		[DataMember(IsRequired = true)]
		public string Id { get; set; }

		/// <summary>
		/// Id des Workers
		/// </summary>
		[DataMember(IsRequired = true)]
		public string WorkerId { get; set; }

		/// <summary>
		/// Optionaler businessKey
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string BusinessKey { get; set; }

		/// <summary>
		/// Prozessvariablen des Prozesses
		/// </summary>
		[NotNull]
		public IReadOnlyDictionary<string, IVariableValueDto> Variables => ((IExternalTaskRequestBase)this).Variables;

		/// <summary>
		/// Settable only through the interface; the public Variables getter reads this value.
		/// </summary>
		IReadOnlyDictionary<string, IVariableValueDto> IExternalTaskRequestBase.Variables { get; set; }

		/// <summary>
		/// Optionale Zusatzattribute
		/// </summary>
		[CanBeNull]
		public IReadOnlyDictionary<string, string> ExtensionProperties => ((IExternalTaskRequestBase)this).ExtensionProperties;

		IReadOnlyDictionary<string, string> IExternalTaskRequestBase.ExtensionProperties { get; set; }

		/// <summary>
		/// Serialized under the name Variables as a plain Dictionary copy. Because this getter
		/// calls ToDictionary on Variables, Variables must be assigned before serialization.
		/// </summary>
		[SuppressMessage("Style", "KR1019:Properties of DataContracts should be DataMembers", Justification = "CKit: Wird nur für die Serialisierung des Requests ins Service-Monitoring benötigt.")]
		[DataMember(Name = nameof(Variables), IsRequired = true)]
		private Dictionary<string, IVariableValueDto> VariablesForSerialization => Variables.ToDictionary(key => key.Key, item => item.Value);

		/// <summary>
		/// Unlike the variables, missing extension properties serialize as null because of the
		/// null-conditional call.
		/// </summary>
		[SuppressMessage("Style", "KR1019:Properties of DataContracts should be DataMembers", Justification = "CKit: Wird nur für die Serialisierung des Requests ins Service-Monitoring benötigt.")]
		[DataMember(Name = nameof(ExtensionProperties), IsRequired = true)]
		private Dictionary<string, string> ExtensionPropertiesForSerialization => ExtensionProperties?.ToDictionary(key => key.Key, item => item.Value);

		[SuppressMessage("Style", "KR1039:Avoid having async functions with only a single await statement as the last one")]
		async Task<ExternalTaskReply> IExternalTaskRequestBase.ExecuteLocalAsync(long? tenantId)
		{
			// Metadata is created only when a tenant id is given; otherwise the monitor receives
			// null metadata.
			var metadata = tenantId.HasValue ? new RequestMetadata { TenantId = tenantId } : null;
			return await ServiceMonitor.ExecuteMonitored<ExternalTaskReply>(new RequestExecutionInfo(this, RequestCallingType.Async, RequestExecutionDirection.Inbound, ServiceRepositoryEntryType.CamundaExternalTask, metadata), ExecuteLocalCore).ConfigureAwait(false);
		}

		/// <summary>
		/// Runs the request synchronously through ExecuteLocal(true) and wraps the reply in an
		/// already completed ValueTask. The cast throws if the reply is not an ExternalTaskReply.
		/// </summary>
		private ValueTask<ExternalTaskReply> ExecuteLocalCore(RequestExecutionInfo executionInfo)
		{
			return new ValueTask<ExternalTaskReply>((ExternalTaskReply)((IRequestBase)this).ExecuteLocal(true));
		}

		/// <summary>
		/// Named in the KnownType attribute so that the data contract serializer learns every
		/// IVariableValueDto implementation, since the dictionary values are declared only by that
		/// interface.
		/// </summary>
		[NotNull]
		private static IEnumerable<Type> GetKnownTypes() => InterfaceImplementationInspector<IVariableValueDto>.Instance.ImplementationTypes;
	}
}
