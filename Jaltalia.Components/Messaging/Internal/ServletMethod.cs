/*
 * Names the two servlet operations, Execute and Cancel.
 */
namespace Jaltalia.Messaging.Internal;

internal enum ServletMethod
{
	Execute,
	Cancel
}
