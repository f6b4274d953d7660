/*
 * Holds the data contract namespace string for the messaging security types.
 */
namespace Jaltalia.Messaging.Security;

internal static class SecurityContract
{
	internal const string Namespace = "http://contracts.example/Messaging/Security";
}
