using Jaltalia.Data.Interfaces;
using Jaltalia.Messaging.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of request objects that depend on a predefined context and that cannot be enqueued.
/// </summary>
[SuppressMessage( "Style", "KR1029:MessageQueue-Requests must return a value (not void)." )]
[SuppressMessage( "Style", "KR1027:MessageQueueRequests must declare ExecutionContext and implement IKeyedRequest." )]
public interface ITransactionalRequest : IKeyedRequest
{
	/// <summary>
	/// Gets the Query Engine context object that holds references to the repositories involved in this request.
	/// </summary>
	IUpdateDatabaseContainer Context { get; }
}
