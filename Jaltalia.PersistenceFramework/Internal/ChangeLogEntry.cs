/*
 * Base undo record for one change to a business entity. The constructor checks the action against
 * the allowed set, binds the entry to the entity's writable context, refuses a locked context and
 * takes a step id from the context's change log. Taking that id opens a step or joins the open
 * one. Entries link to later-listed entries through Next and to a chain of preparer entries. Undo
 * clears both chains while undoing.
 */
using Jaltalia.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal
{
    [DebuggerDisplay("{Action} ({ChangeStepId}) - {LastValue} - {BusinessEntity}")]
    internal abstract class ChangeLogEntry : IChangeLogNode
    {
        /// <summary>
        /// Chain of entries undone after this one and checked by AffectsAny.
        /// </summary>
        private ChangeLogEntry preparer;// preparer of the commit/ rollback operation

        internal ChangeLogEntry(IBusinessEntity entity, ChangeAction action, ChangeAction allowedActions)
        {
            // Throws when the action is not among the allowed flags.
            if (!allowedActions.HasFlag(action))
            {
                throw ExceptionBuilder.InvalidArgumentValue(nameof(action), action);
            }

            Check.Entity(entity);
            this.BusinessEntity = entity;
            this.Context = ((IDataContextAware)entity).Context.AsWritable;
            if (Context.IsLocked)
            {
                throw ExceptionBuilder.LockedContextState(Context.State);
            }
            this.Action = action;
            // Opens a new step or returns IntermediateStep, depending on the log's state.
            this.ChangeStepId = Context.Changes.GetStepId();
        }

        internal ChangeLogEntry(IBusinessEntity entity)
            : this(entity, ChangeAction.Modified, ChangeAction.Modified)
        {
        }

        internal abstract object LastValue { get; }

        internal abstract void InternalUndo(HashSet<IBusinessEntity> affectedEntities);

        public ChangeLogEntry Next { get; set; }

        internal ChangeAction Action { get; }

        internal int ChangeStepId { get; }

        internal DataContext Context { get; }

        internal IBusinessEntity BusinessEntity { get; }

        public bool IsIntermediate => ChangeStepId == ChangeLog.IntermediateStep;

        public bool AffectsAny(HashSet<IBusinessEntity> entities)
        {
            if (entities.Contains(this.BusinessEntity))
            {
                return true;
            }

            // Walks the preparer chain recursively.
            return preparer == null ? false : preparer.AffectsAny(entities);
        }

        /// <summary>
        /// It shouldn't return null
        /// </summary>
        internal ChangeLogEntry Append(ChangeLogEntry logEntry)
        {
            // Walks to the end of this entry's chain and attaches logEntry there; a null logEntry
            // leaves the chain unchanged.
            if (logEntry != null)
            {
                if (logEntry.Context != this.Context)
                {
                    throw ExceptionBuilder.InvalidOperation();
                }

                ChangeLogEntry last = this;
                while (last.Next != null)
                {
                    last = last.Next;
                }
                last.Next = logEntry;
            }
            // Returns this, so in ChangeLog.Add the new entry becomes head with the old list
            // behind it.
            return this;
        }

        internal ChangeLogEntry AddPreparer(ChangeLogEntry logEntry)
        {
            if (logEntry == null)
            {
                return this;
            }
            else if (logEntry.Context != this.Context)
            {
                throw ExceptionBuilder.InvalidContextOperation();
            }
            else
            {
                if (preparer != null)//Append previous preparer to avoid data loss
                {
                    // The earlier preparer becomes the new preparer's own preparer, so they chain
                    // with the newest first.
                    logEntry.AddPreparer(preparer);
                }
                preparer = logEntry;
                return this;
            }
        }

        internal static bool Commit(ChangeLogEntry entry)
        {
            if (entry == null)
            {
                return false;
            }
            else
            {
                // Hands the entry to its context's change log; null returns false.
                entry.Context.Changes.Add(entry);
                return true;
            }
        }

        internal void RollBack()
        {
            this.Context.Changes.Rollback(this);
        }

        internal void Undo(HashSet<IBusinessEntity> affectedEntities, HashSet<IBusinessEntity> bulkCommitted)
        {
            if (Next != null)
            {
                // The rest of the Next chain is undone before this entry, then the preparers, and
                // both links are cleared.
                Next.Undo(affectedEntities, bulkCommitted);
            }
            Next = null;

            // Entries of entities whose context is disposed are skipped.
            if (!((IDataContextAware)BusinessEntity).IsContextDisposed 
                && (bulkCommitted == null || !bulkCommitted.Contains(BusinessEntity)))
            {//Entity is not bulk committed or its committed now (for lob fields, when only commited after a bulky column was updated)
                InternalUndo(affectedEntities);
            }

            if (preparer != null)
            {
                preparer.Undo(affectedEntities, bulkCommitted);
            }
            preparer = null;
        }
    }
}
