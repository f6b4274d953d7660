/*
 * Identifies one subscription by a random Guid and removes it from its event when disposed. Two
 * tokens are equal only when they are the same object or share the Guid, and the hash code comes
 * from the Guid to match.
 */
using System;

namespace Jaltalia.Events
{
    public sealed class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly EventBase eventBase;
        private readonly Guid token = Guid.NewGuid();

        internal SubscriptionToken(EventBase eventBase)
        {
            this.eventBase = eventBase;
        }

        public bool Equals(SubscriptionToken other)
        {
            return other != null && (this == other || token == other.token);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SubscriptionToken);
        }

        public override int GetHashCode()
        {
            return token.GetHashCode();
        }

        public void Dispose()
        {
            eventBase.UnsubscribeCore(this);
        }
    }
}
