/*
 * Holds the data contract namespace for messaging contract types.
 */
namespace Jaltalia.Messaging.Contracts
{
    internal static class MessagingContract
    {
        internal const string Namespace = "http://jaltalia.com/Messaging";
    }
}
