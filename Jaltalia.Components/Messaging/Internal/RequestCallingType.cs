/*
 * Says how a request was invoked, matching the async, sync and local execute paths of
 * IRequestBase.
 */
namespace Jaltalia.Messaging.Internal;

internal enum RequestCallingType
{
	Async,
	Sync,
	Local
}
