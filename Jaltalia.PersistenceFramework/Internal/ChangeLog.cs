/*
 * Undo log of a DataContext, kept as a singly linked list of ChangeLogEntry with the newest step
 * at head. Constructing an entry calls GetStepId, which opens a step with a fresh id for the first
 * entry and gives IntermediateStep to later ones. Add requires an open step and closes it when the
 * entry holding the step id arrives, so a step is a head entry followed by its intermediate
 * entries. Save points remember head, and RollbackToSavePoint undoes whole steps back to that
 * entry. IsRollingBack stops new entries and step ids while undo runs.
 */
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class ChangeLog : IEnumerable<ChangeLogEntry>, IChangeLogNode
    {
        /// <summary>
        /// Step id for entries that join an open step instead of opening one.
        /// </summary>
        internal const int IntermediateStep = -1;
        private readonly DataContext context;
        private ChangeLogEntry head;
        /// <summary>
        /// Set by Rollback so that Add undoes the step as soon as it closes.
        /// </summary>
        private bool mustRollBack;
        /// <summary>
        /// Next step id to hand out; when it equals currentStep, no step is open.
        /// </summary>
        private int stepCounter = 1;
        private int currentStep = 1;

        internal ChangeLog(DataContext context)
        {
            this.context = context;
        }

        private void CheckForInvalidThreadAccess()
        {
            context.CheckForInvalidThreadAccess();
        }
        
        private void InternalUndo(ChangeLogEntry changeLogEntry)
        {
            HashSet<IBusinessEntity> affectedEntities = new HashSet<IBusinessEntity>();
            // The previous flag is restored in finally so a throwing undo does not leave the log
            // blocked.
            bool isRollingBack = IsRollingBack;
            try
            {
                IsRollingBack = true;
                // A null bulk set means every entry of the step is undone.
                changeLogEntry.Undo(affectedEntities, null);
                foreach (IBusinessEntity businessEntity in affectedEntities)
                {
                    ((IDataContextAware)businessEntity).OnDataContextNotification(DataContextAction.SavePointRollback, changeLogEntry.Context);
                }
            }
            finally
            {
                IsRollingBack = isRollingBack;
            }
        }

        private ChangeLogEntry RemoveLastStep()
        {
            if (head == null)
            {
                return null;
            }

            ChangeLogEntry removedEntry = head;
            ChangeLogEntry nonIntermediate = removedEntry;
            // For head A(step 3)→B(-1)→C(-1)→D(step 2), A, B and C are removed and D becomes head.
            while (nonIntermediate.Next != null && nonIntermediate.Next.IsIntermediate)
            {
                nonIntermediate = nonIntermediate.Next;
            }
            head = nonIntermediate.Next;
            nonIntermediate.Next = null;//Cut the removed sequence from the change log

            return removedEntry;
        }

        private void ReconcileChangeLog(HashSet<IBusinessEntity> bulkCommitted)
        {
            // Starts from the log itself as a node, so the head step can be unlinked the same way
            // as later ones.
            IChangeLogNode remaining = this;
            while (remaining.Next != null)
            {
                bool affectsBulkCommitted = false;
                IChangeLogNode removed = remaining;
                do
                {
                    removed = removed.Next;//Find a discarded entry
                    // Checks every entry of the step, including their preparer chains.
                    affectsBulkCommitted |= removed.AffectsAny(bulkCommitted);
                } while (removed.Next != null && removed.Next.IsIntermediate);

                if (affectsBulkCommitted)
                {
                    // The step is dropped without being undone, and remaining stays put so the
                    // next step is checked from the same node.
                    remaining.Next = removed.Next;//Cut away unwanted section
                    removed.Next = null;
                }
                else
                {
                    remaining = removed;
                }
            }
        }

        internal bool IsStepComplete => currentStep == stepCounter;

        internal bool HasChanges
        {
            get
            {
                for (ChangeLogEntry entry = head; entry != null; entry = entry.Next)
                {
                    // True when any entry carries a MustCommit action bit.
                    if ((entry.Action & ChangeAction.MustCommit) != 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool IsRollingBack { get; private set; }

        internal void Add(ChangeLogEntry logEntry)
        {
            CheckForInvalidThreadAccess();
            // Entries produced while undoing are dropped, so undo is never logged.
            if (logEntry == null || IsRollingBack)
            {
                return;
            }

            // Throws when no step is open, the entry belongs to another log, or it carries another
            // step's id.
            if (IsStepComplete
                || logEntry.Context.Changes != this
                || (logEntry.ChangeStepId != currentStep && logEntry.ChangeStepId != IntermediateStep))
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.ChangeLogCorrupt);
            }

            // The new entry goes in front. Example: A takes id 1 and B takes -1; Add(B) makes head
            // B, Add(A) makes A→B and closes step 1.
            head = logEntry.Append(head);

            if (logEntry.ChangeStepId == currentStep)
            {//Last complete step
                currentStep++;
                if (mustRollBack)
                {
                    mustRollBack = false;
                    // Undoes the step just closed, including its entries added earlier.
                    InternalUndo(RemoveLastStep());
                }
            }
        }

        internal void ChangesUndone(IBusinessEntity businessEntity)
        {
            CheckForInvalidThreadAccess();
            // Steps touching the entity are removed without undo.
            ReconcileChangeLog(new HashSet<IBusinessEntity>() { businessEntity });
        }

        internal SavePoint CreateSavePoint()
        {
            CheckForInvalidThreadAccess();
            // Save points can only be taken between steps.
            if (!IsStepComplete || IsRollingBack)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.CannotCreateSavePoint);
            }
            if (context.Changes != this)
            {
                throw ExceptionBuilder.InvalidContextOperation();
            }

            return new SavePoint(context, head);
        }

        internal int GetStepId()
        {
            CheckForInvalidThreadAccess();
            // The first request while no step is open and no rollback runs opens one; all other
            // requests get the intermediate id.
            return !IsRollingBack && stepCounter == currentStep
                ? stepCounter++
                : IntermediateStep;
        }

        internal void Rollback(ChangeLogEntry logEntry)
        {
            CheckForInvalidThreadAccess();
            if (logEntry == null || IsRollingBack)
            {
                return;
            }

            // If the entry is intermediate, the undo waits until the entry carrying the step id
            // closes the step.
            mustRollBack = true;
            Add(logEntry);
        }

        internal void RollbackToSavePoint(ChangeLogEntry committedLogEntry, HashSet<IBusinessEntity> bulkCommitted)
        {
            CheckForInvalidThreadAccess();
            if (IsRollingBack)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.NestedTransactionalCommands);
            }

            try
            {
                IsRollingBack = true;
                HashSet<IBusinessEntity> affectedEntities = new HashSet<IBusinessEntity>();
                // A null entry, or one no longer in the list, makes the loop undo the whole log.
                while (head != null && head != committedLogEntry)
                {
                    ChangeLogEntry removedEntry = RemoveLastStep();
                    // Entries of bulk-committed entities are skipped inside Undo.
                    removedEntry.Undo(affectedEntities, bulkCommitted);
                }
                if (bulkCommitted?.Count > 0)
                {
                    ReconcileChangeLog(bulkCommitted);
                }
                foreach (IBusinessEntity businessEntity in affectedEntities)
                {
                    ((IDataContextAware)businessEntity).OnDataContextNotification(DataContextAction.SavePointRollback, context);
                }
            }
            finally
            {
                // Reset to false rather than restored, since a nested call already threw above.
                IsRollingBack = false;
            }
        }

        public IEnumerator<ChangeLogEntry> GetEnumerator()
        {//Doesn't make sense to expose mutable part of the collection, no edits here
            for (ChangeLogEntry entry = head; entry != null; entry = entry.Next)
            {
                yield return entry;
            }
        }

        IEnumerator IEnumerable.GetEnumerator() 
            => GetEnumerator();

        /// <summary>
        /// The log node never counts as intermediate or as affecting entities, so reconciling only
        /// ever removes entries.
        /// </summary>
        bool IChangeLogNode.IsIntermediate => false;

        ChangeLogEntry IChangeLogNode.Next
        {
            get => head;
            set
            {
                CheckForInvalidThreadAccess();
                head = value;
            }
        }

        bool IChangeLogNode.AffectsAny(HashSet<IBusinessEntity> entities)
        {
            return false;
        }
    }
}
