/*
 * Decides where a request type may run. The allowed execution types are read from
 * ExecutionContextAttribute on TRequest once per closed generic type and cached in a static field.
 * ValidateExecutionType throws for an execution type outside that set, and for any synchronous
 * call that targets a message queue.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Collections.Generic;
using Jaltalia.Reflection;

namespace Jaltalia.Messaging.Internal
{
    internal static class ExecutionContextValidator<TRequest> where TRequest : IRequestBase
    {
        private static ICollection<ServiceRepositoryEntryType> CreateAllowedExecutionTypes()
        {
            var attributes = typeof(TRequest).GetCustomAttributes<ExecutionContextAttribute>(false).ToList();

            // Null rather than an empty list marks a type without the attribute, so
            // ValidateExecutionType skips the allowed-type check for it.
            if (attributes.IsNullOrEmpty())
            {
                return null;
            }

            return attributes.Select(attribute => attribute.ExecutionType).ToList();
        }

        private static readonly ICollection<ServiceRepositoryEntryType> allowedExecutionTypes = CreateAllowedExecutionTypes();

        /// <summary>
        /// A type without attribute may run anywhere; queued requests can only be started asynchronously.
        /// </summary>
        internal static void ValidateExecutionType(ServiceRepositoryEntryType executionType, RequestCallingType callingType)
        {
            // A type marked only for Local and routed to MessageQueue throws here; an unmarked
            // type goes on to the calling-type check.
            if (allowedExecutionTypes != null && !allowedExecutionTypes.Contains(executionType))
                throw new InvalidOperationException(string.Format(ComponentErrors.ExecutionTypeNotAllowed, typeof(TRequest).Name, executionType));

            if (executionType == ServiceRepositoryEntryType.MessageQueue && callingType == RequestCallingType.Sync)
                throw new InvalidOperationException(ComponentErrors.MessageQueueRequestsMustBeCalledWithExecuteAsync);
        }
    }
}
