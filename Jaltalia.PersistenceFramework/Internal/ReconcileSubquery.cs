/*
 * Checks, for one data type, whether stored rows still agree with a set of entities. Prepare adds
 * one primary-key parameter per entity. StoreQueryResult indexes the returned rows by key.
 * CanBeReconciled then compares each entity with its row. The answer is false until a result has
 * been stored.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Jaltalia.Data.Interfaces;

    internal sealed class ReconcileSubquery<TData> : ObjectQueryBase<TData>, IReconcileQuery
        where TData : class, new()
    {
        /// <summary>
        /// A HashSet, so adding the same entity twice returns false.
        /// </summary>
        private readonly HashSet<IBusinessEntity<TData>> entities = new HashSet<IBusinessEntity<TData>>();

        private Dictionary<EntityKey, TData> queryResult;

        internal ReconcileSubquery()
            : base(false)
        {
        }

        /// <summary>
        /// There are three cases. With no stored result, the answer is false. With no row for the
        /// key, the entity can be reconciled only if it is deleted. With a row present, the entity
        /// must not be deleted and its data must equal the row.
        /// </summary>
        private bool CanBeReconciled(IBusinessEntity<TData> entity)
        {
            if (this.queryResult == null)
            {
                return false;
            }

            if (!this.queryResult.TryGetValue(entity.Key, out var data))
            {
                return entity.RowState == DataRowState.Deleted;
            }

            return entity.RowState != DataRowState.Deleted
                   && PersistenceInfo<TData>.AreEqual(data, entity.DataHolder);
        }

        void IObjectQuery.Prepare(ICollection<QueryObjectsParameter> parameters)
        {
            var key = PersistenceInfo<TData>.PrimaryKey;

            foreach (var entity in this.entities)
            {
                var data = new TData();

                // When the key revision returns null, no parameter is added for this entity. It
                // then finds no row, so it counts as reconciled only if deleted.
                if (key.SetAndReviseKey(data, entity.Key.Values, entity.Context.TenantInfo) is null)
                {
                    continue;
                }

                parameters.Add(key.CreateQueryParameter(data, true));
            }
        }

        /// <summary>
        /// ToDictionary throws ArgumentException if two returned rows share a primary key.
        /// </summary>
        void IObjectQuery.StoreQueryResult()
            => this.queryResult = this.QueryResult.ToDictionary(item => PersistenceInfo<TData>.PrimaryKey.GetKey(item));

        /// <summary>
        /// The cast throws for an entity whose data type is not TData.
        /// </summary>
        bool IReconcileQuery.Add(IBusinessEntity entity) => this.entities.Add((IBusinessEntity<TData>)entity);

        /// <summary>
        /// This is true when there are no entities.
        /// </summary>
        bool IReconcileQuery.CanBeReconciled => this.entities.All(this.CanBeReconciled);
    }
}
