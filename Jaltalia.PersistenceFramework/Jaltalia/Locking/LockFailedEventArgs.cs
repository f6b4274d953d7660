/*
 * Event data for a failed lock, holding lock information per aggregate root. LockInfo returns the
 * Values collection of that dictionary rather than a separate list.
 */
using System;
using System.Collections.Generic;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Locking
{
    public sealed class LockFailedEventArgs : EventArgs
    {
        internal LockFailedEventArgs(IDictionary<IAggregateRoot, LockInfo> entityInfo)
        {
            this.EntityInfo = entityInfo;
        }

        public IEnumerable<LockInfo> LockInfo
        {
            get { return this.EntityInfo.Values; }
        }

        public IDictionary<IAggregateRoot, LockInfo> EntityInfo
        {
            get;
        }
    }
}
