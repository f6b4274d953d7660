/*
 * A service repository entry extended with a Camunda topic name and a lock timeout.
 */
using System;

namespace Jaltalia.Messaging.Internal.Contracts;

public interface ICamundaRepositoryEntry : IServiceRepositoryEntry
{
	TimeSpan LockTimeout { get; }
	string Topic { get; }
}
