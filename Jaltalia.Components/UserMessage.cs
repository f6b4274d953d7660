/*
 * Immutable message for display, holding a source, text, kind and optional lifetime, with its
 * creation time captured when the object is built. Equality and hashing use only source, text and
 * kind. Two messages with the same content but different lifetimes or ages therefore compare
 * equal.
 */
using System.Diagnostics;

using Jaltalia.Diagnostics;

namespace Jaltalia
{
    [DebuggerDisplay("{Message}")]
    public class UserMessage : IEquatable<UserMessage>
    {
        /// <summary>
        /// Set from `EnvironmentHelper.Now` as the object is constructed. `IsOutdated` later
        /// measures the age against the same clock.
        /// </summary>
        private readonly DateTime _creationDate = EnvironmentHelper.Now;

        public UserMessage(
            string messageSource,
            string message,
            TimeSpan lifetime,
            MessageKind messageKind = MessageKind.Error)
        {
            if (messageSource.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(messageSource));
            }

            if (message.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(message));
            }

            MessageSource = messageSource;
            Message = message;
            Lifetime = lifetime;
            MessageKind = messageKind;
        }

        /// <summary>
        /// Uses `TimeSpan.MaxValue` as the "never expires" lifetime that `IsOutdated` recognises.
        /// </summary>
        public UserMessage(
            string messageSource,
            string message,
            MessageKind messageKind = MessageKind.Error)
            : this(messageSource, message, TimeSpan.MaxValue, messageKind)
        {
        }

        public string MessageSource { get; }

        public string Message { get; }

        public MessageKind MessageKind { get; }

        public TimeSpan Lifetime { get; }

        public string MessageKindString => MessageKind.ToString();

        public override bool Equals(object? obj)
        {
            return Equals(obj as UserMessage);
        }

        public bool Equals(UserMessage? other)
        {
            return other != null &&
                MessageSource == other.MessageSource &&
                Message == other.Message &&
                MessageKind == other.MessageKind;
        }

        public override int GetHashCode()
        {
            // XOR of ordinal string hashes, consistent with `Equals`, which compares the strings
            // with ordinal `==`. Lifetime is excluded, matching `Equals`.
            return MessageSource.GetHashCode(StringComparison.Ordinal) ^
                Message.GetHashCode(StringComparison.Ordinal) ^
                MessageKind.GetHashCode();
        }

        /// <summary>
        /// The `MaxValue` check short-circuits before the addition, which would otherwise overflow
        /// `DateTime`. Example: created at 10:00 with a 5-minute lifetime, it becomes outdated once
        /// the clock passes 10:05.
        /// </summary>
        public bool IsOutdated =>
            Lifetime != TimeSpan.MaxValue && _creationDate + Lifetime < EnvironmentHelper.Now;
    }
}
