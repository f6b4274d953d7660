/*
 * A repository entry for queued requests, adding the target database name, a delay, a priority and
 * a queue id.
 */
using System;

namespace Jaltalia.Messaging.Internal;

public interface IMessageQueueRepositoryEntry : IServiceRepositoryEntry
{
	string DatabaseName { get; }
	TimeSpan Delay { get; }
	long Priority { get; }
	long QueueId { get; }
}
