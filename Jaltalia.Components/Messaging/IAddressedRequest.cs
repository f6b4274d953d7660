using Jaltalia.Messaging.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of request objects that can be enqueued to execute on a single specified database.
/// </summary>
[SuppressMessage( "Style", "KR1029:MessageQueue-Requests must return a value (not void)." )]
[SuppressMessage( "Style", "KR1027:MessageQueueRequests must declare ExecutionContext and implement IKeyedRequest." )]
public interface IAddressedRequest : IKeyedRequest
{
	/// <summary>
	/// Gets the name of the database on which this request is to be processed.
	/// </summary>
	string DatabaseName { get; }

	/// <summary>
	/// Gets the id (owned by Query Engine Maintenance) of the group that this request belongs to.
	/// </summary>
	long QueueId { get; }
}
