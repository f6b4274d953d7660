/*
 * A handle for an asynchronous request's outcome that is also its own awaiter. Because GetAwaiter
 * returns this interface and it provides INotifyCompletion, IsCompleted and GetResult, a caller
 * can await it directly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Jaltalia.Messaging.Internal;

public interface IAsyncRequestResult : INotifyCompletion
{
	string Id { get; }

	bool CanWait { get; }
	Exception Exception { get; }
	void Finish();
	bool IsCompleted { get; }
	bool IsFaulted { get; }
	/// <summary>
	/// WaitFor returns a bool for a timed wait; Reply and Exception hold the outcome.
	/// </summary>
	bool WaitFor( TimeSpan timeout );
	object Reply { get; }

	[EditorBrowsable( EditorBrowsableState.Never )]
	[SuppressMessage( "Design", "CA1024:Use properties where appropriate" )]
	IAsyncRequestResult GetAwaiter();

	/// <summary>
	/// Returns this same interface type rather than a separate wrapper, so awaiting the result
	/// still goes through this contract.
	/// </summary>
	IAsyncRequestResult ConfigureAwait( bool continueOnCapturedContext );

	[EditorBrowsable( EditorBrowsableState.Never )]
	[SuppressMessage( "Design", "CA1024:Use properties where appropriate" )]
	object GetResult();
}
