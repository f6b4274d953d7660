/*
 * Holds the namespace constant that the messaging data contracts reference as
 * MessagingContract.Namespace.
 */
namespace Jaltalia.Messaging;

internal static class MessagingContract
{
	internal const string Namespace = "http://contracts.example/Messaging";
}
