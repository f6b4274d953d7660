/*
 * Data context that holds no entities and accepts no changes: its tracking members do nothing, it
 * reports no count and no changes, it grants every lock, and CheckWritable throws. Its GetList and
 * GetLists methods read entities through DataContextHelper, or through the context's helper for a
 * runtime type, and pass this context along so the results belong to it.
 */
using Jaltalia.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
    public sealed class ReadOnlyDataContext : DataContextBase
    {
        internal ReadOnlyDataContext(ITenantInfo tenantInfo) : base(tenantInfo)
        {
        }

        public sealed override int Count => 0;

        public sealed override bool HasChanges => false;

        public sealed override DataContextState State => DataContextState.ReadOnly;

        /// <summary>
        /// Granted without any check, since this context tracks no edits.
        /// </summary>
        internal sealed override bool AcquireLock(IAggregateRoot aggregateRoot, bool throwOnError)
        {
            return true;
        }
        internal sealed override void Add(IDataContextAware item) { }
        public sealed override void CheckWritable()
        {
            throw this.LogException(ExceptionBuilder.InvalidOperation(InternalErrors.ContextIsReadOnly));
        }
        internal sealed override void Deleted(IBusinessEntity entity) { }
        internal sealed override bool Remove(IDataContextAware item)
        {
            return false;
        }
        internal sealed override void UnDeleted(IBusinessEntity entity) { }

        public BusinessEntityList<TEntity> GetList<TEntity>()
            where TEntity : class, IMasterSetupEntity
        {
            return DataContextHelper<TEntity>.Helper.GetAll(this);
        }

        public BusinessEntityList<TEntity> GetList<TEntity>(EntityKey key, params Jaltalia.IMemberInfo[] keyFields)
            where TEntity : class, IAggregateRoot
        {
            Check.Key(key);
            // EntityKey.Any asks for every row, which is allowed only for setup or master entity
            // types; any other type throws.
            if (key == EntityKey.Any)
            {
                if (typeof(ISetupEntity).IsAssignableFrom(typeof(TEntity)) || typeof(IMasterEntity).IsAssignableFrom(typeof(TEntity)))
                {
					return DataContextHelper<TEntity>.Helper.GetAll(this);
				}
                else
                {
					throw ExceptionBuilder.InvalidOperation(InternalErrors.SetupEntitiesOnly);
				}
            }
            // Key fields are checked only when a real key is given.
            Check.ArgumentList(keyFields, "keyFields");
			return DataContextHelper<TEntity>.Helper.GetList(key, this, keyFields);
		}

        public IList<BusinessEntityList<TEntity>> GetLists<TEntity>(IList<EntityKey> keys, params Jaltalia.IMemberInfo[] keyFields) where TEntity : class, IAggregateRoot
        {
            Check.Argument(keys, "keys");
            Check.ArgumentList(keyFields, "keyFields");
			// An empty key list returns an empty array without running a query.
			if (keys.Count > 0)
            {
				return DataContextHelper<TEntity>.Helper.GetLists(keys, this, keyFields);
			}

			return new BusinessEntityList<TEntity>[0];
		}

        [EditorBrowsable(EditorBrowsableState.Never)]
        public IList<TEntity> GetList<TEntity>(DataTable primaryKeys) where TEntity : class, IAggregateRoot
        {
            Check.Argument(primaryKeys, "primaryKeys");
            return DataContextHelper<TEntity>.Helper.GetList(primaryKeys, this);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public System.Collections.IList GetList(Type entityType, EntityKey key, params Jaltalia.IMemberInfo[] keyFields)
        {
            Check.Key(key);
            if (key == EntityKey.Any)
            {
                // Applies the same rule as the generic overload, checked against the runtime type.
                if (typeof(ISetupEntity).IsAssignableFrom(entityType) || typeof(IMasterEntity).IsAssignableFrom(entityType))
                {
					return this.GetHelper(entityType).GetAll(this);
				}
                else
                {
					throw ExceptionBuilder.InvalidOperation(InternalErrors.SetupEntitiesOnly);
				}
            }
            Check.ArgumentList(keyFields, "keyFields");
			return this.GetHelper(entityType).GetList(key, this, keyFields);
		}
    }
}
