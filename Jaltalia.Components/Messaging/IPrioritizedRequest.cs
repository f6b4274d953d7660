using Jaltalia.Messaging.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of a request object that can influence its processing priority while it is enqueued.
/// </summary>
[SuppressMessage( "Style", "KR1029:MessageQueue-Requests must return a value (not void)." )]
[SuppressMessage( "Style", "KR1027:MessageQueueRequests must declare ExecutionContext and implement IKeyedRequest." )]
public interface IPrioritizedRequest : IKeyedRequest
{
	/// <summary>
	/// Gets the request's priority offset.
	/// </summary>
	long? PriorityOffset { get; }
}
