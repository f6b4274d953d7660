/*
 * A web service repository entry adding a binding type, remote addresses, a security mode and an
 * optional timeout.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Messaging.Internal;

public interface IWebServiceRepositoryEntry : IServiceRepositoryEntry
{
	BindingType BindingType { get; }
	IEnumerable<string> RemoteAddresses { get; }
	SecurityMode SecurityMode { get; }
	TimeSpan? Timeout { get; }
}
