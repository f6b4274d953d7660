/*
 * Forwards validation through the interface, which has no type parameter, into the static generic
 * ExecutionContextValidator<TRequest>, so each request type gets its own closed type; Default is
 * the shared instance.
 */
using Jaltalia.Messaging.Internal;
using Jaltalia.ServiceModel;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	internal sealed class ExecutionContextValidator : IExecutionContextValidator
	{
		internal static IExecutionContextValidator Default { get; } =
				new ExecutionContextValidator();

		void IExecutionContextValidator.ValidateExecutionType<TRequest>(
				ServiceRepositoryEntryType executionType,
				RequestCallingType callingType)
		{
			ExecutionContextValidator<TRequest>.ValidateExecutionType(
					executionType, callingType);
		}
	}
}
