/*
 * Defines the lock data types and two lock managers. LockKey identifies a lock by type and id,
 * LockInfo records the user, application and session holding it along with the start and expiry
 * times, and ListLocksRequest is a filter in which empty values mean "any". MemoryLockManager
 * keeps one LockInfo per key in a keyed collection guarded by a single monitor; it grants,
 * extends, releases and lists locks by session id and treats expired locks as free.
 * ZeroClientLockManager grants every request and stores nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Jaltalia.Collections.Generic;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.Locking
{
    [DataContract]
    public sealed class ListLocksRequest
    {
        /// <summary>
        /// Serialized as "DatabaseNames" and omitted when null.
        /// </summary>
        [DataMember(Name = "DatabaseNames", EmitDefaultValue = false)]
        private ICollection<string> databaseNames;

        /// <summary>
        /// Falls back to an empty array, for example when none is passed or deserialization skips
        /// the constructor; adding to that array throws NotSupportedException.
        /// </summary>
        public ICollection<string> DatabaseNames => this.databaseNames ?? (this.databaseNames = Array.Empty<string>());

        [DataMember(EmitDefaultValue = false)]
        public string ApplicationName { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public string LockId { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public TableIdentifier LockType { get; set; } = TableIdentifier.Empty;

        [DataMember(EmitDefaultValue = false)]
        public string SessionId { get; set; } = string.Empty;

        [DataMember(EmitDefaultValue = false)]
        public string UserIdentifier { get; set; } = string.Empty;

        public ListLocksRequest(ICollection<string> databaseNames = null)
        {
            this.databaseNames = databaseNames;
        }

        /// <summary>
        /// Ignores DatabaseNames; true when no other filter criterion is set.
        /// </summary>
        public bool IsDefault => 
            this.ApplicationName.IsNullOrEmpty()
            && this.LockId.IsNullOrEmpty()
            && this.LockType == TableIdentifier.Empty
            && this.SessionId.IsNullOrEmpty()
            && this.UserIdentifier.IsNullOrEmpty();
    }

    [DebuggerDisplay("{Identifier}")]
    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    public sealed class LockInfo : IEquatable<LockInfo>
    {
        /// <summary>
        /// Set only by the constructor that takes an ILockOwner; the other constructors leave it
        /// null.
        /// </summary>
        private readonly Jaltalia.Internal.WeakReference<ILockOwner> owner;

        /// <summary>
        /// All fields are empty and both dates are MinValue; IsNullOrEmpty compares against it by
        /// value.
        /// </summary>
        public static LockInfo Empty { get; } = new LockInfo();

        private LockInfo() : this(LockKey.Empty, string.Empty, string.Empty, string.Empty, DateTime.MinValue, DateTime.MinValue)
        {
        }

        /// <summary>
        /// Null strings become empty and a null key becomes LockKey.Empty, so equality and hashing
        /// never meet a null here.
        /// </summary>
        public LockInfo(LockKey key, string userIdentifier, string applicationName, string sessionId, DateTime lockedAt, DateTime lockedUntil)
        {
            this.Key = key ?? LockKey.Empty;
            this.UserIdentifier = userIdentifier ?? string.Empty;
            this.ApplicationName = applicationName ?? string.Empty;
            this.SessionId = sessionId ?? string.Empty;
            this.LockedAt = lockedAt;
            this.LockedUntil = lockedUntil;
        }

        /// <summary>
        /// Starts now with no user or application and never expires (MaxValue) unless it is
        /// extended.
        /// </summary>
        public LockInfo(LockKey key, ILockOwner owner)
            : this(key, null, null, owner?.SessionId, DateTime.Now, DateTime.MaxValue)
        {
            this.owner = new Jaltalia.Internal.WeakReference<ILockOwner>(owner);
        }

        /// <summary>
        ///  composite key of lock type and id
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public LockKey Key { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public string UserIdentifier { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public string ApplicationName { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public string SessionId { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime LockedAt { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime LockedUntil { get; private set; }

        public string Identifier => this.Key.Identifier;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ILockOwner Owner => this.owner.Target;

        public static bool IsNullOrEmpty(LockInfo lockInfo)
        {
            // Value equality, so any instance whose fields all match Empty counts as empty.
            return ReferenceEquals(lockInfo, null) || lockInfo.Equals(Empty);
        }

        public override string ToString()
        {
            return this.Identifier;
        }

        /// <summary>
        /// Counts from now, not from the old expiry: with a 5-minute timeout at 10:00, LockedUntil
        /// becomes 10:05.
        /// </summary>
        internal void Extend(TimeSpan lockTimeout)
        {
            this.LockedUntil = EnvironmentHelper.Now + lockTimeout;
        }

        #region Equality / GetHashCode

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LockInfo);
        }

        /// <summary>
        /// All six data fields must match; the owner is not compared.
        /// </summary>
        public bool Equals(LockInfo other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            return
                other.Key == this.Key
                && other.UserIdentifier == this.UserIdentifier
                && other.ApplicationName == this.ApplicationName
                && other.SessionId == this.SessionId
                && other.LockedAt == this.LockedAt
                && other.LockedUntil == this.LockedUntil;
        }

        /// <summary>
        /// XOR of the field hashes; strings are hashed ordinally, matching the ordinal == in
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Key.GetHashCode()
                ^ this.UserIdentifier.GetHashCode(StringComparison.Ordinal)
                ^ this.ApplicationName.GetHashCode(StringComparison.Ordinal)
                ^ this.SessionId.GetHashCode(StringComparison.Ordinal)
                ^ this.LockedAt.GetHashCode()
                ^ this.LockedUntil.GetHashCode();
        }

        public static bool operator ==(LockInfo left, LockInfo right)
        {
            // Two nulls are equal through ReferenceEquals, and null never equals a non-null
            // instance.
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(LockInfo left, LockInfo right)
        {
            return !(left == right);
        }
        #endregion
    }

    [DataContract(Namespace = "http://jaltalia.example/DataAccess")]
    [DebuggerDisplay("{LockType} - {LockId}")]
    public sealed class LockKey : IEquatable<LockKey>
    {
        public static LockKey Empty { get; } = new LockKey(TableIdentifier.Empty, string.Empty);

        public LockKey(TableIdentifier lockType, string lockId)
        {
            this.LockType = lockType;
            this.LockId = lockId;
        }

        [DataMember(EmitDefaultValue = false)]
        public TableIdentifier LockType { get; private set; }

        [DataMember(EmitDefaultValue = false)]
        public string LockId { get; private set; }

        #region Equality / GetHashCode

        public override int GetHashCode()
        {
            return this.LockType.GetHashCode() ^ this.LockId.GetHashCode(StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LockKey);
        }

        /// <summary>
        /// LockId is compared ordinally, and LockType through its own ==.
        /// </summary>
        public bool Equals(LockKey other)
        {
            return !ReferenceEquals(other, null)
                && other.LockId == this.LockId
                && other.LockType == this.LockType;
        }

        public static bool operator ==(LockKey left, LockKey right)
        {
            return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
        }

        public static bool operator !=(LockKey left, LockKey right)
        {
            return !(left == right);
        }
        #endregion

        public override string ToString()
        {
            return this.Identifier;
        }

        /// <summary>
        /// Example: type Orders with id 42 gives "Orders - 42"; an empty id gives the type text
        /// alone.
        /// </summary>
        public string Identifier => this.LockId.IsNullOrEmpty() ? this.LockType.ToString() : this.LockType.ToString() + " - " + this.LockId;
    }

    public sealed class LockOwner : ILockOwner
    {
        public string SessionId { get; }

        /// <summary>
        /// Each instance gets a new GUID session, so its locks are separate from every other
        /// owner's.
        /// </summary>
        public LockOwner() : this(Guid.NewGuid().ToString())
        {
        }

        public LockOwner(string sessionId)
        {
            SessionId = sessionId;
        }
    }

    public sealed class MemoryLockManager : ILockManager
    {
        /// <summary>
        /// Keyed by LockKey, so the collection holds at most one LockInfo per key.
        /// </summary>
        private sealed class LockDictionary : JaltaliaKeyedCollection<LockKey, LockInfo>
        {
            protected override LockKey GetKeyForItem(LockInfo item) => item.Key;
        }

        /// <summary>
        /// Every read and write of locks goes through this one monitor.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly LockDictionary locks = new LockDictionary();

        /// <summary>
        /// Returns null when every key was granted, otherwise the live locks that other sessions
        /// hold. Keys granted earlier in the loop stay held even when a conflict is returned.
        /// Ownership is decided by sessionId alone.
        /// </summary>
        public ICollection<LockInfo> TryAcquireLocks(string userIdentifier, string applicationName, string sessionId, TimeSpan lockTimeout, ICollection<LockKey> keys)
        {
            if (keys == null) throw new ArgumentNullException(nameof(keys));
            ICollection<LockInfo> ret = null;
            lock (this.syncRoot)
            {
                foreach (var key in keys)
                {
                    bool createNew = true;
                    if (this.locks.TryGetItem(key, out var lockInfo))
                    {
                        createNew = false;
                        // Acquiring again in the same session extends the lock instead of
                        // reporting a conflict.
                        if (lockInfo.SessionId == sessionId)
                        {
                            lockInfo.Extend(lockTimeout);
                            continue;
                        }
                        // An expired lock from another session is dropped and replaced: if
                        // LockedUntil is 10:00 and now is 10:01, the new lock runs from 10:01 to
                        // 10:01 plus the timeout.
                        if (lockInfo.LockedUntil < EnvironmentHelper.Now)
                        {
                            this.locks.Remove(lockInfo);
                            createNew = true;
                        }
                        else
                        {
                            // Created only on the first conflict, with room for every key.
                            if (ret == null) ret = new List<LockInfo>(keys.Count);
                            ret.Add(lockInfo);
                        }
                    }
                    if (createNew)
                    {
                        var now = EnvironmentHelper.Now;
                        this.locks.Add(new LockInfo(key, userIdentifier, applicationName, sessionId, now, now + lockTimeout));
                    }
                }
            }
            return ret;
        }

        public void ReleaseLocks(string applicationName, string sessionId, ICollection<LockKey> /* optional */ keys)
        {
            lock (this.syncRoot)
            {
                // With null or no keys, every lock of the session is released.
                if (keys.IsNullOrEmpty())
                {
                    this.locks.RemoveWhere(x => x.SessionId == sessionId);
                }
                else
                {
                    foreach (var key in keys)
                    {
                        // Keys that another session holds, or that are not locked at all, are
                        // skipped without error.
                        if (this.locks.TryGetItem(key, out var lockInfo)
                            && lockInfo.SessionId == sessionId)
                        {
                            this.locks.Remove(key);
                        }
                    }
                }
            }
        }

        public ICollection<LockInfo> ListLocks(ListLocksRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            // The query is only composed here; it runs in ToList under the monitor. Expired locks
            // are filtered out but not removed.
            IEnumerable<LockInfo> enu = this.locks.Where(lockInfo => lockInfo.LockedUntil >= EnvironmentHelper.Now);
            if (!request.ApplicationName.IsNullOrEmpty()) enu = enu.Where(lockInfo => lockInfo.ApplicationName == request.ApplicationName);
            if (!request.LockId.IsNullOrEmpty()) enu = enu.Where(lockInfo => lockInfo.Key.LockId == request.LockId);
            if (request.LockType != TableIdentifier.Empty) enu = enu.Where(lockInfo => lockInfo.Key.LockType == request.LockType);
            if (!request.SessionId.IsNullOrEmpty()) enu = enu.Where(lockInfo => lockInfo.SessionId == request.SessionId);
            if (!request.UserIdentifier.IsNullOrEmpty()) enu = enu.Where(lockInfo => lockInfo.UserIdentifier == request.UserIdentifier);
            lock (this.syncRoot)
            {
                return enu.ToList();
            }
        }

        /// <summary>
        /// Extends every lock of the session, including expired ones not yet removed, and returns
        /// how many were extended.
        /// </summary>
        public int RefreshLocks(string applicationName, string sessionId, TimeSpan lockTimeout)
        {
            int updatedCount = 0;
            lock (this.syncRoot)
            {
                foreach (var lockInfo in this.locks)
                {
                    if (lockInfo.SessionId == sessionId)
                    {
                        lockInfo.Extend(lockTimeout);
                        updatedCount++;
                    }
                }
            }
            return updatedCount;
        }

        public void Reset()
        {
            lock (this.syncRoot)
            {
                // Drops every lock, whatever its session.
                this.locks.Clear();
            }
        }
    }

    /// <summary>
    /// Implements the interface explicitly, so its members are reachable only through
    /// IClientLockManager.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class ZeroClientLockManager : IClientLockManager
    {
        /// <summary>
        /// The lock never expires and is stamped with the current user and application.
        /// </summary>
        private static LockInfo CreateLockInfo(LockKey key, string session)
        {
            return new LockInfo(
                key,
                EnvironmentHelper.UserPrincipalName,
                EnvironmentHelper.ApplicationName,
                session,
                EnvironmentHelper.Now,
                DateTime.MaxValue);
        }

        LockInfo IClientLockManager.GetLockInfo(LockKey key)
        {
            return LockInfo.Empty;
        }

        bool IClientLockManager.IsLocked(LockKey key)
        {
            return false;
        }

        ICollection<LockInfo> IClientLockManager.ListLocks(ILockOwner lockOwner)
        {
            return Array.Empty<LockInfo>();
        }

        bool IClientLockManager.TryAcquireLock(ILockOwner lockOwner, TimeSpan lockTimeout, LockKey key, [MaybeNullWhen(true), NotNullWhen(false)] out LockInfo lockInfo)
        {
            // Always builds a LockInfo and reports success only for a non-null owner; a null owner
            // gets the literal session "sessionId".
            lockInfo = CreateLockInfo(key, lockOwner?.SessionId ?? "sessionId");
            return lockOwner != null;
        }

        bool IClientLockManager.TryAcquireLocks(ILockOwner lockOwner, TimeSpan lockTimeout, ICollection<LockKey> keys, [MaybeNullWhen(true), NotNullWhen(false)] out ICollection<LockInfo> lockInfo)
        {
            // Builds one LockInfo per key; a null keys collection makes Select throw
            // ArgumentNullException.
            lockInfo = keys.Select(key => CreateLockInfo(key, lockOwner?.SessionId ?? "sessionId")).ToList();
            return lockOwner != null;
        }

        /// <summary>
        /// Nothing is stored, so there is nothing to release.
        /// </summary>
        void IClientLockManager.ReleaseLocks(ILockOwner lockOwner, ICollection<LockKey> keys)
        {
        }

        void IClientLockManager.ReleaseLock(ILockOwner lockOwner, LockKey key)
        {
        }

        ICollection<LockInfo> IClientLockManager.ListLocks(ListLocksRequest request)
        {
            return Array.Empty<LockInfo>();
        }
    }
}
