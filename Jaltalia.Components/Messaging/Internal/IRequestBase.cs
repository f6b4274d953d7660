/*
 * Core request contract with three ways to execute: asynchronous, synchronous and local. The local
 * path takes a shouldExecuteIntercepted flag that defaults to true.
 */
using System.ComponentModel;

namespace Jaltalia.Messaging.Internal;

public interface IRequestBase
{
	IAsyncRequestResult ExecuteAsync();
	object ExecuteSync();
	[EditorBrowsable( EditorBrowsableState.Never )]
	object ExecuteLocal( bool shouldExecuteIntercepted = true );
}
