/*
 * Checks a request type against a repository entry type and a calling type: Async, Sync or Local.
 */
namespace Jaltalia.Messaging.Internal;

internal interface IExecutionContextValidator
{
	void ValidateExecutionType<TRequest>( ServiceRepositoryEntryType executionType, RequestCallingType callingType )
		where TRequest : IRequestBase;
}
