using Jaltalia.Messaging.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of a request object that can be executed after a specified delay.
/// </summary>
[SuppressMessage( "Style", "KR1029:MessageQueue-Requests must return a value (not void)." )]
[SuppressMessage( "Style", "KR1027:MessageQueueRequests must declare ExecutionContext and implement IKeyedRequest." )]
public interface IDelayedRequest : IKeyedRequest
{
	/// <summary>
	/// Gets the length of time to wait after the request is first attempted to be processed.
	/// </summary>
	TimeSpan? Delay { get; }
}
