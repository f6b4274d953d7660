/*
 * Tracks the objects attached to one DataContext, kept in a set of owned items plus an immutable
 * list of deleted entities, and drives commit, rollback, refresh and disposal over them. Rollback
 * and commit preparation go through FrozenExecute, which keeps calling a step function until no
 * new owned or deleted entities appear. Commits turn entities into per-database, per-table update
 * objects and send them through DataCache. Bulk entity types are sent in parallel chunks. Chunks
 * that were saved before a failure are remembered so a later savepoint rollback can revert them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using System.Collections.Immutable;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class DataContextBag : IDisposable
    {
        /// <summary>
        /// Delay before the single reconcile retry.
        /// </summary>
        private const int reconcileRetryTime = 5 * 1000; // 5s

        /// <summary>
        /// Items attached to the context; the set ignores duplicates, so Add returns false for an
        /// item already owned.
        /// </summary>
        private readonly HashSet<IDataContextAware> ownedItems = new HashSet<IDataContextAware>();
        private readonly DataContext context;
        /// <summary>
        /// Immutable, so it can be read as a stable snapshot while it is replaced on each change;
        /// it may hold duplicates.
        /// </summary>
        private ImmutableList<IBusinessEntity> deletedEntities = ImmutableList<IBusinessEntity>.Empty;

        /// <summary>
        /// Non-null only while FrozenExecute runs; it holds the owned entities already handed to
        /// the step function.
        /// </summary>
        private HashSet<IBusinessEntity>? frozenEntities;
        /// <summary>
        /// Entities saved by bulk chunks (plus normal entities) before a bulk failure;
        /// ClearDeletedEntities and Rollback(SavePoint) read it.
        /// </summary>
        private HashSet<IBusinessEntity>? bulkCommittedEntities;

        internal DataContextBag(DataContext context)
        {
            this.context = context;
        }

        private delegate IEnumerable<IBusinessEntity> FrozenFunc(IEnumerable<IBusinessEntity> changed, IEnumerable<IBusinessEntity> deleted);

        internal bool ForceHasChanges { get; set; }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The owned items and the deleted list are emptied before any notification is sent, so
        /// handlers see an empty bag. Because false sorts before true, items that are not entities
        /// (such as lists) are notified first and entities last; the sort is stable, so order is
        /// kept within each group.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                List<IDataContextAware> list = [.. this.ownedItems];
                this.ownedItems.Clear();
                list.Add(this.deletedEntities);
                this.deletedEntities = this.deletedEntities.Clear();

                foreach (IDataContextAware item in list.OrderBy(item => item is IBusinessEntity))
                {
                    item?.OnDataContextNotification(DataContextAction.Disposed, this.context);
                }
            }
        }

        /// <summary>
        /// Groups update objects by database name, and within a database by runs of the same schema
        /// and table. A new UpdateTable starts whenever the table differs from the last one added,
        /// so input order is kept: A.t1, A.t2, A.t1 yields three tables, not two. Entities whose
        /// CreateUpdateObject returns null are skipped, so the result can be empty. Every entity
        /// must implement ISupportUpdate, or the cast throws.
        /// </summary>
        private static ICollection<UpdateDatabase> GetUpdates(IEnumerable<IBusinessEntity> changedEntities)
        {
            Dictionary<string, UpdateDatabase> databaseList = [];
            foreach (IBusinessEntity item in changedEntities)
            {
                UpdateObject? updateData = ((ISupportUpdate)item).CreateUpdateObject();
                if (updateData != null)
                {
                    TableIdentifier objectInfo = item.TableIdentifier;
                    if (!databaseList.TryGetValue(objectInfo.DatabaseName, out UpdateDatabase? updateDatabaseList))
                    {
                        databaseList.Add(objectInfo.DatabaseName, updateDatabaseList = new UpdateDatabase(objectInfo.DatabaseName));
                    }

                    UpdateTable? updateTableList = updateDatabaseList.Tables.LastOrDefault();
                    if (updateTableList == null || updateTableList.SchemaName != objectInfo.SchemaName || updateTableList.TableName != objectInfo.TableName)
                    {
                        updateDatabaseList.Tables.Add(updateTableList = new UpdateTable(objectInfo));
                    }

                    updateTableList.Objects.Add(updateData);
                }
            }

            return databaseList.Values;
        }

        /// <summary>
        /// Only one freeze can run at a time: the first pass stores its snapshot with
        /// CompareExchange, and a nested call returns at once. Each pass hands the step function
        /// the new owned entities and the deleted ones not yet handled. After the call the owned
        /// set is read again, and the previous snapshot is subtracted from it. Example: pass 1 sees
        /// {a, b}; the step adds c, so pass 2 sees {a, b, c} minus {a, b} = {c}. Entities that the
        /// step returns are added to the next pass. The loop ends when a pass finds nothing new.
        /// </summary>
        private void FrozenExecute(FrozenFunc frozenFunc)
        {
            HashSet<IBusinessEntity> frozenNow;
            HashSet<IBusinessEntity> deletedNow;
            using (DataContext.NotificationLock())
            {
                frozenNow = new HashSet<IBusinessEntity>(this.ownedItems.OfType<IBusinessEntity>());
                if (System.Threading.Interlocked.CompareExchange(ref this.frozenEntities, frozenNow, null) != null)
                {
                    // Already frozen once in this same turn when rolling back a second time
                    return;
                }

                deletedNow = new HashSet<IBusinessEntity>(this.deletedEntities);
            }

            HashSet<IBusinessEntity> deletedExecuted = [];
            try
            {
                while (frozenNow.Count > 0 || deletedNow.Count > 0)
                {
                    IEnumerable<IBusinessEntity> changed = frozenFunc(frozenNow, deletedNow);

                    using (DataContext.NotificationLock())
                    {
                        // The exchange stores the full current set for the next comparison and
                        // returns the previous one, which is subtracted to leave only newly owned
                        // entities.
                        frozenNow = new HashSet<IBusinessEntity>(this.ownedItems.OfType<IBusinessEntity>());
                        frozenNow.ExceptWith(System.Threading.Interlocked.Exchange(ref this.frozenEntities, new HashSet<IBusinessEntity>(frozenNow)));

                        deletedExecuted.UnionWith(deletedNow);
                        deletedNow = new HashSet<IBusinessEntity>(this.deletedEntities);
                    }

                    deletedNow.ExceptWith(deletedExecuted);

                    frozenNow.UnionWith(changed);
                }
            }
            finally
            {
                // Reset even on exceptions, or every later FrozenExecute would return at once.
                _ = System.Threading.Interlocked.Exchange(ref this.frozenEntities, null);
            }
        }

        private void NotifyLists(DataContextAction action)
        {
            // A copy is iterated because a list's notification may change ownedItems. On rollback
            // actions a failing list is logged and skipped; for any other action the first failure
            // propagates and the remaining lists are not notified.
            foreach (IBusinessEntityList list in this.ownedItems.OfType<IBusinessEntityList>().ToList())
            {
                try
                {
                    list.OnDataContextNotification(action, this.context);
                }
                catch (Exception e)
                {
                    if (action == DataContextAction.Rollback || action == DataContextAction.SavePointRollback)
                    {
                        // Best effort here, we must allow the rollback to take place even if the lists cannot rollback.
                        // In the worst case the list might contain entities not known by DataContext.
                        this.context.Logger.Error(action, e);
                        continue;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// A true result means the query found the changes already stored; UpdateData then treats
        /// the update as done. The query runs at most twice, with a 5 s pause between the attempts.
        /// </summary>
        private static bool Reconcile(IEnumerable<IBusinessEntity> changedEntities)
        {
            ReconcileQuery reconcile = new ReconcileQuery(changedEntities.ToList());

            try
            {
                return reconcile.Execute();
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Retry once after 5 seconds because it could be that the entity was saved in the first attempt.
                System.Threading.Thread.Sleep(reconcileRetryTime);

                try
                {
                    return reconcile.Execute();
                }
                catch (System.ServiceModel.CommunicationException ce2)
                {
                    // Wrap to avoid infinite retries in DataContextBag.UpdateData
                    throw new ReconcileException(JaltaliaErrors.ReconcileExceptionText, ce2);
                }
            }
        }

        /// <summary>
        /// Non-aggregate-roots sort before aggregate roots. ToList runs PrepareRollback on every
        /// candidate before any Rollback call is made. Only items that answer true are rolled back.
        /// It returns no entities, so FrozenExecute's loop goes on only if the rollback itself
        /// attaches or deletes entities.
        /// </summary>
        private IEnumerable<IBusinessEntity> RollbackChanges(IEnumerable<IDataContextAware> candidates, IEnumerable<IBusinessEntity> deleted)
        {
            candidates.OrderBy(item => item is IAggregateRoot)
                      .Where(item => item.OnDataContextNotification(DataContextAction.PrepareRollback, this.context))
                      .ToList()
                      .ForEach(item => item.OnDataContextNotification(DataContextAction.Rollback, this.context));

            // Deleted entities that accept PrepareRollback are handed back to the owned set before
            // they are taken out of the deleted list.
            this.ownedItems.Add(deleted.Where(entity => entity.OnDataContextNotification(DataContextAction.PrepareRollback, this.context)).ToList());
            ImmutableList<IBusinessEntity>.Builder removeList = this.deletedEntities.ToBuilder();
            removeList.Remove(deleted);
            this.deletedEntities = removeList.ToImmutableList();

            return Enumerable.Empty<IBusinessEntity>();
        }

        /// <summary>
        /// Counts each deleted entry, duplicates included, on top of the owned items.
        /// </summary>
        internal int Count => this.ownedItems.Count + this.deletedEntities.Count;

        internal bool Add(IDataContextAware item)
        {
            return this.ownedItems.Add(item);
        }

        /// <summary>
        /// With no bulk failure recorded, all deletions are treated as done and the list is
        /// emptied. After a bulk failure, only entities recorded in bulkCommittedEntities are
        /// dropped, so the other deletions stay pending.
        /// </summary>
        private void ClearDeletedEntities()
        {
            if (this.bulkCommittedEntities == null)
            {
                this.deletedEntities = this.deletedEntities.Clear();
            }
            else
            {
                ImmutableList<IBusinessEntity>.Builder removeList = this.deletedEntities.ToBuilder();
                removeList.RemoveWhere(entity => this.bulkCommittedEntities.Contains(entity));
                this.deletedEntities = removeList.ToImmutableList();
            }
        }

        internal void Deleted(IBusinessEntity entity)
        {
            // Appends without a duplicate check.
            this.deletedEntities = this.deletedEntities.Add(entity);
        }

        /// <summary>
        /// The sorter gathers entities through FrozenExecute, and SortItems orders them. Any items
        /// left in the sorter afterwards could not be ordered and are reported as circular
        /// references. Deleted entities come first in the result, and Union drops duplicates.
        /// </summary>
        internal IList<IBusinessEntity> GetChangesForCommit()
        {
            EntitySorter sorter = new EntitySorter(this.context);
            this.FrozenExecute(sorter.PrepareCommit);

            IList<IBusinessEntity> result = sorter.SortItems();
            if (sorter.Count != 0)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.CircularUpdateReferences + DataContextBase.GetTraceStrings(sorter.Items));
            }

            return this.deletedEntities.Union(result).ToList();
        }

        internal IList<IDataContextAware> GetAll()
        {
            return this.ownedItems.Concat(this.deletedEntities).OfType<IDataContextAware>().ToList();
        }

        internal IList<IBusinessEntity> GetChangedEntities()
        {
            // Only owned entities that are context-locked count as changed, together with all
            // deleted entities, without duplicates.
            return [.. this.ownedItems.OfType<IBusinessEntity>().Where(entity => entity.IsContextLocked).Union(this.deletedEntities)];
        }

        internal void LockReleased()
        {
            // A copy is iterated because notifications may change ownedItems.
            foreach (IDataContextAware item in this.ownedItems.ToList())
            {
                item.OnDataContextNotification(DataContextAction.ReleaseLocks, this.context);
            }
        }

        /// <summary>
        /// Collects the controllers of owned and deleted aggregate roots; each root must implement
        /// IRowManagerControlled. When a table cache is set up, the whole cache is refreshed once,
        /// since the set removes duplicates. Rows from that cache are then dropped from the per-row
        /// refresh, and all other rows go to RefreshQuery.
        /// </summary>
        internal void Refresh()
        {
            List<IContextAwareController> rowsToRefresh = [.. this.ownedItems.OfType<IAggregateRoot>()
                                                                       .Concat(this.deletedEntities.OfType<IAggregateRoot>())
                                                                       .Select(entity => ((IRowManagerControlled)entity).Controller)];

            ISet<ITableCache> setupCaches = rowsToRefresh.Select(item => item.TableCache).Where(cache => cache.IsSetup).ToHashSet();
            if (setupCaches.Count > 0)
            {
                rowsToRefresh.RemoveWhere(controller => setupCaches.Contains(controller.TableCache));

                foreach (ITableCache cache in setupCaches)
                {
                    cache.Cache.Refresh();
                }
            }

            RefreshQuery.Execute(rowsToRefresh);
        }

        /// <summary>
        /// The result reflects only the owned set. A deleted entity is also taken out of the
        /// deleted list (first occurrence only) whatever the result.
        /// </summary>
        internal bool Remove(IDataContextAware item)
        {
            bool result = this.ownedItems.Remove(item);
            if (item is IBusinessEntity entity)
            {
                this.deletedEntities = this.deletedEntities.Remove(entity);
            }

            return result;
        }

        internal void Rollback()
        {
            // Cleared first so ClearDeletedEntities empties the whole deleted list after the
            // rollback. Entities are rolled back before lists are notified.
            this.bulkCommittedEntities = null;
            this.FrozenExecute(this.RollbackChanges);
            this.NotifyLists(DataContextAction.Rollback);
            this.ClearDeletedEntities();
        }

        internal void Rollback(SavePoint savePoint)
        {
            // Takes and clears the bulk set in one step, so a second savepoint rollback does not
            // see it again.
            HashSet<IBusinessEntity>? bulkTemporary = System.Threading.Interlocked.Exchange(ref this.bulkCommittedEntities, null);
            savePoint.Rewind(this.context, bulkTemporary);
            this.NotifyLists(DataContextAction.SavePointRollback);

            if (bulkTemporary != null)
            {
                // Now the context has been fully rolled back to the savepoint state
                // We don't need to commit the source of the temporary entities anymore
                // Because we force the SavePoint.Rollback to also delete them.
                this.context.SetState(DataContextState.Committed);

                // We tell the entities that their changes can now be discarded since the temporary entities
                // don't exist anymore.
                using (DataContext.NotificationLock())
                {
                    foreach (IBusinessEntity entity in bulkTemporary)
                    {
                        entity.OnDataContextNotification(DataContextAction.CommitTemporary, this.context);
                    }
                }
            }
        }

        internal bool UnDeleted(IBusinessEntity entity)
        {
            ImmutableList<IBusinessEntity> remaining = this.deletedEntities.Remove(entity);
            // ImmutableList.Remove returns the same instance when the entity is not in the list,
            // so reference equality means it was not deleted.
            if (remaining == this.deletedEntities)
            {
                return false;
            }

            this.deletedEntities = remaining;
            return this.Add(entity);
        }

        /// <summary>
        /// With no bulk types, everything goes in one update carrying the lock string. Otherwise
        /// normal entities are updated first without the lock string, and then bulk chunks run in
        /// parallel. Locks are released explicitly only after all chunks succeed. Deleted entities
        /// are cleared in every case, even after a failure.
        /// </summary>
        internal void UpdateChanges(IList<IBusinessEntity> changedEntities, string? lockString)
        {
            this.bulkCommittedEntities = null;

            if (!this.context.BulkEntityTypes.Any())
            {
                this.UpdateData(changedEntities, lockString, true);
                this.ClearDeletedEntities();
                return;
            }

            // Normal updates
            IList<IBusinessEntity> normalEntities = [.. changedEntities.Where(entity => !this.context.IsBulkEntity(entity))];
            if (normalEntities.Count > 0)
            {
                this.UpdateData(normalEntities, null, true);
            }

            IEnumerable<IBusinessEntity> changedBulk = changedEntities.Where(this.context.IsBulkEntity);
            // With BulkSplitAggregates the bulk entities are cut into plain fixed-size chunks.
            // Otherwise each aggregate is kept whole in one chunk.
            IEnumerable<IEnumerable<IBusinessEntity>> chunks = this.context.BulkSplitAggregates
                ? changedBulk.GetChunks(this.context.BulkSize)
                : GetAggregatedChunks(changedBulk, this.context.BulkSize, changedEntities.Count);

            List<BulkChunk> bulkItems = chunks.Select(chunk => new BulkChunk(chunk)).ToList();

            try
            {
                bulkItems.AsParallel().WithDegreeOfParallelism(this.context.BulkParallelism).ForAll(this.UpdateBulkData);

                if (!string.IsNullOrEmpty(lockString))
                {
                    DataCache.ReleaseLocks(this.context);
                }
            }
            catch
            {
                // These entities were saved temporarily in a savepoint and cannot be rolled back
                // We must set them so a later rollback to savepoint reverts them
                this.bulkCommittedEntities = new HashSet<IBusinessEntity>(bulkItems.Where(chunk => chunk.IsCommitted).SelectMany(chunk => chunk.Entities));
                this.bulkCommittedEntities.Add(normalEntities);
                throw;
            }
            finally
            {
                this.ClearDeletedEntities();
            }
        }

        /// <summary>
        /// Whole aggregate groups are appended, roots first, and a chunk is emitted once it reaches
        /// chunkSize, so a chunk can exceed it. Example: chunkSize 3 with groups of 2, 2 and 1
        /// gives chunks of 4 and 1. maxSize only caps the initial list capacity. Each entity must
        /// be a BusinessEntityBase, or the cast throws.
        /// </summary>
        private static IEnumerable<IEnumerable<IBusinessEntity>> GetAggregatedChunks(IEnumerable<IBusinessEntity> source, int chunkSize, int maxSize)
        {
            maxSize = Math.Min(chunkSize, maxSize);
            List<IBusinessEntity>? current = null;
            IEnumerable<IGrouping<IAggregateRoot?, IBusinessEntity>> groups = source.GroupBy(entity => ((BusinessEntityBase)entity).AggregateRoot);
            foreach (IGrouping<IAggregateRoot?, IBusinessEntity> item in groups)
            {
                current ??= new List<IBusinessEntity>(maxSize);
                current.Add(item.OrderBy(entity => entity is IAggregateRoot ? 0 : 1));

                if (current.Count >= chunkSize)
                {
                    yield return current;
                    current = null;
                }
            }

            if (current != null)
            {
                yield return current;
            }
        }

        /// <summary>
        /// Runs on parallel workers. IsCommitted is set only after the update returns, so a failed
        /// chunk is never recorded as committed.
        /// </summary>
        private void UpdateBulkData(BulkChunk bulkChunk)
        {
            this.UpdateData(bulkChunk.Entities, null, true);
            bulkChunk.IsCommitted = true;

            this.context.DoNotifyBulkProgress(DataContextAction.CommitTemporary, bulkChunk.Entities.Count);
        }

        /// <summary>
        /// On a CommunicationException, Reconcile decides what happens next. If the changes are
        /// found stored, the update counts as done. If not, one more attempt is made with retry
        /// off, and a second failure rethrows. A ReconcileException from Reconcile is not caught
        /// here.
        /// </summary>
        private void UpdateData(IList<IBusinessEntity> changedEntities, string? lockString, bool retryOnException)
        {
            ICollection<UpdateDatabase> updateInfo = GetUpdates(changedEntities);

            if (updateInfo.Count > 0)
            {
                try
                {
                    DataCache.UpdateData(updateInfo, lockString);
                }
                catch (System.ServiceModel.CommunicationException)
                {
                    // Try to load the version stamp from the database.
                    // This way we can detect if the error happened because the
                    // changes where saved in a previous transaction.
                    // Or maybe the data was changed on another program
                    // in the few milliseconds between saving and reconnecting.
                    if (!Reconcile(changedEntities))
                    {
                        if (retryOnException)
                        {
                            // Not commited. Try again
                            this.UpdateData(changedEntities, lockString, false);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(lockString))
            {
                // Release locks manually when there is nothing to update
                DataCache.ReleaseLocks(this.context);
            }
        }
    }
}
