/*
 * Orders the entities of a commit so that each is written after the entities it must follow, and
 * validates them before writing. PrepareCommit asks each changed entity whether it takes part.
 * Accepted entities of bulk types go into a plain list, and the rest go into the dependency graph,
 * with edges taken from the GetUpdateOrder answers of both entities in each pair. Triggers then
 * run on committed and deleted entities, bulk progress is reported every BulkSize bulk entities,
 * and entities that the triggers changed are validated again. SortItems is meant to follow
 * PrepareCommit: it returns the graph order followed by the bulk entities in the order they
 * arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Jaltalia.Internal;
using Jaltalia.PersistenceFramework.Validation;


namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class EntitySorter : DependencySorter<IBusinessEntity>
    {
        private readonly DataContext context;
        /// <summary>
        /// Created on the first PrepareCommit that finds bulk entity types in the context. While it
        /// is null, every accepted entity goes through AddEntity and SortItems returns the base
        /// order unchanged.
        /// </summary>
        private List<IBusinessEntity> bulkEntities;

        internal EntitySorter(DataContext context)
        {
            this.context = context;
        }

        internal IEnumerable<IBusinessEntity> PrepareCommit(IEnumerable<IBusinessEntity> changed,
            IEnumerable<IBusinessEntity> deleted)
        {
            var exceptions = new List<AggregateException>();
            var commited = new List<IBusinessEntity>();
            var retained = new List<IBusinessEntity>();
            if (context.BulkEntityTypes.Any() && bulkEntities is null)
                bulkEntities = new List<IBusinessEntity>(context.Count);

            foreach (var entity in changed)
            {
                try
                {
                    // A false answer keeps the entity out of this commit and puts it in retained.
                    // An AggregateException is collected rather than rethrown, so every changed
                    // entity is checked before anything is thrown.
                    if (((IDataContextAware)entity).OnDataContextNotification(DataContextAction.PrepareCommit, context))
                    {
                        commited.Add(entity);
                        // Bulk entities skip the pairwise GetUpdateOrder checks in AddEntity, so
                        // they get no ordering edges at all. SortItems appends them after the
                        // sorted entities.
                        if (bulkEntities != null && context.IsBulkEntity(entity))
                            bulkEntities.Add(entity);
                        else
                            this.AddEntity(entity);
                    }
                    else
                        retained.Add(entity);
                }
                catch (AggregateException ex)
                {
                    exceptions.Add(ExceptionBuilder.SetSource(ex, entity));
                }
            }

            // Throwing here happens before any trigger runs, so a failed validation leaves every
            // trigger unrun.
            if (exceptions.Count != 0)
                throw CreateAggregateException(exceptions);

            context.CleanupAggregatesWithChanges();

            IChangeLogNode changes = context.Changes;
            // New change-log entries are linked in front of this entry, so a walk from the later
            // head to oldHead visits only the entries written by triggers and the cleanups.
            var oldHead = changes.Next;
            // Shared by the committed and deleted loops, so one progress batch can span both. With
            // BulkSize 100, 60 committed bulk entities and 50 deleted ones give one report of 100
            // during the deletes and a final report of 10.
            var count = 0;
            foreach (var entity in commited)
            {
                entity.RunTriggers();

                if (context.IsBulkEntity(entity) && ++count == context.BulkSize)
                {
                    context.DoNotifyBulkProgress(DataContextAction.PrepareCommit, count);
                    count = 0;
                }
            }

            foreach (var entity in deleted)
            {
                entity.RunTriggers();

                if (context.IsBulkEntity(entity) && ++count == context.BulkSize)
                {
                    context.DoNotifyBulkProgress(DataContextAction.PrepareCommit, count);
                    count = 0;
                }

                // Deleted entities are taken out of the sorter's items so that they do not appear
                // in the sort.
                base.RemoveItem(entity);
            }

            if (count > 0)
                context.DoNotifyBulkProgress(DataContextAction.PrepareCommit, count);

            // A second cleanup covers aggregate changes made by the triggers themselves.
            context.CleanupAggregatesWithChanges();

            if (!ReferenceEquals(changes.Next, oldHead))
                ValidateTriggerChangedEntities(context, exceptions, oldHead, changes.Next);

            // A retained entity is returned only if it is still locked to the context or still has
            // changes. The Where is lazy, so both checks run when the caller enumerates the
            // result.
            return retained.Where(entity => ((IDataContextAware)entity).IsContextLocked || ((IDataContextAware)entity).HasChanges);
        }

        /// <summary>
        /// Collects each entity that has a MustCommit entry between newHead and oldHead into a set,
        /// so an entity logged several times is notified once. The notification's return value is
        /// ignored here; only its exceptions matter, and they are thrown together after every
        /// entity has been checked.
        /// </summary>
        private void ValidateTriggerChangedEntities(DataContext context, List<AggregateException> exceptions,
            ChangeLogEntry oldHead, ChangeLogEntry newHead)
        {
            var set = new HashSet<IBusinessEntity>();
            //we visit the whole change log, but we call OnDataContextNotification only once
            for (; newHead != null && !ReferenceEquals(newHead, oldHead); newHead = newHead.Next)
            {
                if ((newHead.Action & ChangeAction.MustCommit) == 0)
                    continue; //only MustCommit change can be affected by a data annotation attribute

                set.Add(newHead.BusinessEntity);
            }

            foreach (var entity in set)
            {
                try
                {
                    ((IDataContextAware)entity).OnDataContextNotification(DataContextAction.PrepareCommit, context);
                }
                catch (AggregateException ex)
                {
                    exceptions.Add(ExceptionBuilder.SetSource(ex, entity));
                }
            }

            if (exceptions.Count != 0)
                throw CreateAggregateException(exceptions);
        }

        /// <summary>
        /// Bulk entities always come after the dependency-sorted entities, in the order
        /// PrepareCommit added them.
        /// </summary>
        public override IList<IBusinessEntity> SortItems()
        {
            if (bulkEntities is null)
                return base.SortItems();

            var ls = base.SortItems();
            var result = new List<IBusinessEntity>(ls.Count + bulkEntities.Count);
            result.AddRange(ls);
            result.AddRange(bulkEntities);
            return result;
        }

        private AggregateException CreateAggregateException(IList<AggregateException> exceptions)
        {
            // A single exception is reused rather than wrapped. Flatten then lifts nested
            // aggregates so InnerExceptions holds the individual failures.
            var exception = exceptions.Count == 1 ? exceptions[0] : new AggregateException(exceptions[0].Message, exceptions);
            exception = exception.Flatten();

            // The exception becomes silent only when the context asks for it and
            // ValidationManager.IsUserGuiltlessOf is false for every inner exception.
            if (context.ThrowSilentAggregateExceptionOnCommit && !exception.InnerExceptions.Any(ValidationManager.IsUserGuiltlessOf))
                exception = new SilentAggregateException(exception.Message, exception.InnerExceptions);

            return exception;
        }

        /// <summary>
        /// Null input is ignored. If AddItem returns false, no edges are added, so an entity that
        /// was already added keeps its existing edges.
        /// </summary>
        private void AddEntity(IBusinessEntity entity)
        {
            if (entity is null)
                return;

            if (!base.AddItem(entity))
                return;

            foreach (var other in base.Items)
            {
                if (ReferenceEquals(entity, other))
                    continue;

                // Both entities are asked, so either side can impose an order. UpdateAfter from
                // entity makes entity depend on other, and UpdateBefore reverses the edge. Any
                // other enum value throws.
                var order = ((ISupportUpdate)entity).GetUpdateOrder(other);
                switch (order)
                {
                    case UpdateOrder.UpdateAfter: base.AddDependency(entity, other); break;
                    case UpdateOrder.UpdateBefore: base.AddDependency(other, entity); break;
                    case UpdateOrder.None: break;
                    default: throw ExceptionBuilder.SwitchClauseDefaultError(order);
                }

                // The mirror question: UpdateAfter from other makes other depend on entity. If
                // both sides give contradicting answers, both edges are added.
                order = ((ISupportUpdate)other).GetUpdateOrder(entity);
                switch (order)
                {
                    case UpdateOrder.None: break;
                    case UpdateOrder.UpdateAfter: base.AddDependency(other, entity); break;
                    case UpdateOrder.UpdateBefore: base.AddDependency(entity, other); break;
                    default: throw ExceptionBuilder.SwitchClauseDefaultError(order);
                }
            }
        }
    }
}
