namespace Jaltalia.Messaging.Workflow;

/// <summary>
/// Separate from Jaltalia.Messaging.MessagingContract; the namespace is different.
/// </summary>
internal static class MessagingContract
{
	internal const string Namespace = "http://contracts.example/Workflow/Messaging";
}
