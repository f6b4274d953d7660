/*
 * Wraps one UserMessage as a factory that yields that message, or nothing once the message is
 * outdated.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Windows.Forms.Message.Internal
{
    internal sealed class UserMessageWrapper : IUserMessageFactory
    {
        private readonly UserMessage userMessage;

        internal UserMessageWrapper(string displayName, string message, TimeSpan lifetime, MessageKind messageKind)
        {
            this.userMessage = new UserMessage(displayName, message, lifetime, messageKind);
        }

        public IEnumerable<UserMessage> CreateMessages()
        {
            // IsOutdated is checked on each enumeration, so the same wrapper can yield the message
            // now and nothing later.
            if (userMessage.IsOutdated)
                yield break;

            yield return userMessage;
        }
    }
}
