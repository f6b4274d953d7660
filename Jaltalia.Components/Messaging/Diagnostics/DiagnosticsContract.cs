/*
 * Holds the contract namespace string for the Jaltalia.Messaging.Diagnostics types.
 */
namespace Jaltalia.Messaging.Diagnostics;

internal static class DiagnosticsContract
{
	internal const string Namespace = "http://contracts.example/Jaltalia/Messaging/Diagnostics";
}
