/*
 * Holds the state of an adding-new-entity event for a BusinessEntityList. That state is a TData
 * data holder, an optional concrete entity type, optional raw subkey values and an optional
 * aggregate root. Handlers can write Key into the data holder, assign NewEntity themselves, or
 * call CreateEntity so the framework builds the entity from the current data holder. Assigning a
 * non-null NewEntity replaces DataHolder with that entity's own data, so later Key reads and
 * writes go to the new entity's data.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class AddingNewEntityEventArgsImplementation<TEntity, TData>
        : AddingNewEntityEventArgs<TEntity>
        where TEntity : class, IBusinessEntity<TData>
        where TData : class, new()
    {
        /// <summary>
        /// Type to instantiate; when null, TEntity is used instead.
        /// </summary>
        private readonly Type concreteType;
        private readonly IAggregateRoot initRoot;
        /// <summary>
        /// Raw subkey values as passed in, kept so SetSubkey can apply them later through a
        /// different key definition.
        /// </summary>
        private readonly object[] initSubkey;
        /// <summary>
        /// Revised subkey; stays null until the constructor or SetSubkey produces one.
        /// </summary>
        private EntityKey subkey;

        internal AddingNewEntityEventArgsImplementation(
            BusinessEntityList<TEntity> entityList,
            TData initData,
            Type concreteType,
            object[] initSubkey,
            IAggregateRoot initRoot)
            : base(entityList)
        {
            this.concreteType = concreteType;
            DataHolder = initData;
            this.initRoot = initRoot;
            this.initSubkey = initSubkey;
            if (initSubkey != null && initSubkey.Length != 0)
            {
                // Only aggregate-root types get the subkey written through the primary key here;
                // for other types subkey stays null until SetSubkey is called.
                if (typeof(IAggregateRoot).IsAssignableFrom(concreteType ?? typeof(TEntity)))
                {
                    // Writes the raw values into initData and keeps the revised key, using the
                    // tenant info of the list's context.
                    subkey = PersistenceInfo<TData>.PrimaryKey.SetAndReviseKey(initData, initSubkey, entityList.Context.TenantInfo);
                }
            }
        }

        internal TData DataHolder { get; private set; }

        public override EntityKey Key
        {
            // Both accessors work on whatever DataHolder currently is, so a key set before
            // CreateEntity ends up in the created entity's data.
            get => PersistenceInfo<TData>.PrimaryKey.GetKey(DataHolder);
            set => PersistenceInfo<TData>.PrimaryKey.SetKey(DataHolder, value);
        }

        public override TEntity NewEntity
        {
            get { return (TEntity)NewObject; }
            set
            {
                NewObject = value;
                if (value != null)
                {
                    // A null value clears NewObject but keeps the previous DataHolder.
                    DataHolder = value.DataHolder;
                }
            }
        }

        public sealed override EntityKey Subkey => subkey;

        /// <summary>
        /// Falls back from the revised subkey to the raw values; with no revised key and two raw
        /// values it gives 2, and with neither it gives 0.
        /// </summary>
        internal int SubkeyLength => subkey?.Length ?? initSubkey?.Length ?? 0;

        internal bool SetSubkey(KeyDefinition<TData> subkeyDefinition)
        {
            // A definition of another length, such as 3 against 2 raw values, is rejected without
            // touching the data holder.
            if (subkeyDefinition.Length != SubkeyLength)
            {
                return false;
            }

            subkey = subkeyDefinition.SetAndReviseKey(DataHolder, initSubkey, EntityList.Context.TenantInfo);
            return (subkey != null);
        }

        public sealed override TConcreteEntity CreateEntity<TConcreteEntity>()
        {
            // Builds the entity from the current DataHolder in the writable context under
            // initRoot, then records it through NewEntity; the cast goes through object to convert
            // the generic type to TEntity.
            TConcreteEntity e = DataContextHelper<TConcreteEntity, TData>.CreateEntity(DataHolder, EntityList.Context.AsWritable, initRoot);
            NewEntity = (TEntity)(object)e;
            return e;
        }

        internal TEntity CreateEntity()
        {
            Type type = concreteType ?? typeof(TEntity);
            // An abstract or interface type can't be instantiated, so the type is taken from the
            // data holder; if that lookup gives null the original type is kept.
            if (type.IsAbstract || type.IsInterface)
            {
                type = PersistenceInfo<TData>.GetBusinessEntityType(DataHolder) ?? type;
            }

            IEntityCreator<TData> helper = (IEntityCreator<TData>)DataContextHelper.GetHelper(type);
            // Assigning through NewEntity also sets NewObject and DataHolder to the new entity's
            // values.
            return NewEntity = (TEntity)helper.CreateEntity(DataHolder, EntityList.Context.AsWritable, initRoot);
        }
    }
}
