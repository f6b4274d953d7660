/*
 * Holds a server-side CancellationToken, which it can cancel or set on a request through
 * AdjustTokenForRequest, and hands out further references through AddReference.
 */
using System;
using System.Threading;

namespace Jaltalia.Messaging.Internal;

interface IServerCancellationWrapper : IDisposable
{
	CancellationToken CancellationToken { get; }
	TRequest AdjustTokenForRequest<TRequest>( TRequest request )
		where TRequest : IRequestBase;

	IServerCancellationWrapper AddReference();
	void Cancel();
}
