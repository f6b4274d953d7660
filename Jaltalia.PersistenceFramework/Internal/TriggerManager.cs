/*
 * TriggerManager keeps a per-entity-type trigger list, seeded once from TriggerInspector, and
 * dispatches an entity to those triggers according to its row state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal {
	internal static class TriggerManager<TEntity> where TEntity : class, IBusinessEntity, new() {
		private static List<Trigger<TEntity>> triggers;

		/// <summary>
		/// LazyInitializer publishes a single list even under concurrent first access. Later
		/// inspector results do not reach an already built list.
		/// </summary>
		internal static ICollection<Trigger<TEntity>> Triggers => LazyInitializer.EnsureInitialized(ref triggers, () => TriggerInspector.Instance.GetTriggers<TEntity>().ToList());

		internal static void Register(Trigger<TEntity> trigger) {
			Check.Argument(trigger, nameof(trigger));
			// Registering goes through Triggers, so the inspector snapshot is loaded first for
			// this entity type.
			Triggers.Add(trigger);
		}

		/// <summary>
		/// The three private handlers read the field directly, so they depend on RunTriggers having
		/// already called Triggers to build the list.
		/// </summary>
		private static void OnDelete(TEntity entityToDelete, DataContext deletingContext) => triggers.ForEach(trigger => trigger.OnDelete(entityToDelete, deletingContext));

		private static void OnInsert(TEntity newEntity) => triggers.ForEach(trigger => trigger.OnInsert(newEntity));

		private static void OnUpdate(TEntity originalEntity, TEntity updatedEntity) => triggers.ForEach(trigger => trigger.OnUpdate(originalEntity, updatedEntity));

		internal static void RunTriggers(TEntity entity) {
			if (Triggers.IsNullOrEmpty()) {
				return;
			}
			// GetRowState decides which trigger callback runs. The read-only copy (AsReadOnly)
			// serves as the original entity for updates and as the deleted entity for deletes.
			var rowState = ((BusinessEntityBase)(object)entity).GetRowState();
			switch (rowState) {
				case System.Data.DataRowState.Added:
					OnInsert(entity);
					break;
				case System.Data.DataRowState.Deleted:
					OnDelete((TEntity)entity.AsReadOnly, entity.Context.AsWritable);
					break;
				// An unchanged aggregate root still gets OnUpdate when its writable context lists
				// it among aggregates with changes, which covers changes made elsewhere in the
				// aggregate.
				case System.Data.DataRowState.Unchanged:
					var aggregateRoot = entity as IAggregateRoot;
					if (aggregateRoot != null && aggregateRoot.Context.AsWritable.AggregatesWithChanges.Contains(aggregateRoot)) {
						OnUpdate((TEntity)entity.AsReadOnly, entity);
					}
					break;
				case System.Data.DataRowState.Modified:
					OnUpdate((TEntity)entity.AsReadOnly, entity);
					break;
				// Detached entities run no triggers.
				case System.Data.DataRowState.Detached:
					break;
				// Any other row state throws.
				default:
					throw ExceptionBuilder.SwitchClauseDefaultError(rowState);
			}
		}
	}
}
