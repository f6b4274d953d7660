/*
 * Carries out a single change to one member of one entity so that it can be rolled back. SetValue
 * returns false for an equal value. Otherwise it registers the lock with the entity's writable
 * context and throws a nested-change error if the context refuses. It then prepares a log entry,
 * begins editing, applies the change, optionally fires member changed, and commits. Dispose rolls
 * back an entry that was never committed and unregisters the lock from the context.
 */
using Jaltalia.Internal;
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal abstract class PropertyUpdateLock<TProperty> : IPropertyUpdateLock
    {
        internal PropertyUpdateLock(BusinessEntityBase entity, Jaltalia.IMemberInfo memberInfo, bool suppressMemberChanged)
        {
            Check.Entity(entity);
            Check.Argument(memberInfo, "memberInfo");

            this.Entity = entity;
            this.MemberInfo = memberInfo;
            this.suppressMemberChanged = suppressMemberChanged;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                this.Dispose(true);
                if (context != null)
                {
                    context.RemoveUpdateLock(this);
                }
                disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        internal virtual void Dispose(bool disposing)
        {
            // An entry that exists but is not committed means SetValue stopped after
            // PrepareChange, so the change is undone.
            if (disposing && !committed && logEntry != null)
            {
                logEntry.RollBack();
            }
        }
        internal BusinessEntityBase Entity { get; }
        public Jaltalia.IMemberInfo MemberInfo { get; }
        IBusinessEntity IPropertyUpdateLock.Entity => (IBusinessEntity)Entity;

        internal bool SetValue(TProperty value)
        {
            if (!IsDifferent(value))
            {
                return false;
            }

            context = ((IDataContextAware)Entity).Context.AsWritable;
            // A refused registration means a change of the same member is already under way.
            if (!context.AddUpdateLock(this))
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.NestedPropertyChange, this.MemberInfo.DisplayName, this.Entity.DisplayName);
            }
            
            logEntry = this.PrepareChange();
            ChangeLogEntry helper;
            this.Entity.InternalBeginEdit(true, out helper);
            // The begin-edit helper joins the log entry, so a commit or rollback covers both.
            logEntry.AddPreparer(helper);
            this.Apply();
            if (!suppressMemberChanged)
            {
                Entity.FireMemberChanged(this.MemberInfo, true);
            }
            ChangeLogEntry.Commit(logEntry);
            committed = true;
            return true;
        }

        internal abstract void Apply();

        internal abstract bool IsDifferent(TProperty value);

        internal abstract ChangeLogEntry PrepareChange();

        #region IEquatable<IPropertyUpdateLock> Members

        public bool Equals(IPropertyUpdateLock other)
        {
            // Identity is the type argument together with the entity and the member info, both
            // compared by reference.
            var sameType = other as PropertyUpdateLock<TProperty>;
            return sameType != null && sameType.Entity == Entity && sameType.MemberInfo == MemberInfo;
        }

        public sealed override bool Equals(object obj)
        {
            return Equals(obj as IPropertyUpdateLock);
        }

        public sealed override int GetHashCode()
        {
            // Identity-based hash codes match the reference comparisons in Equals.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Entity) ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(MemberInfo);
        }
        #endregion

        readonly bool suppressMemberChanged;
        bool disposed;
        bool committed;
        ChangeLogEntry logEntry;
        DataContext context;
    }
}
