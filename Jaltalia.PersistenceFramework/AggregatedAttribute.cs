/*
 * Class attribute that places a data type under a given aggregate root data type. It is valid only
 * on data holders, where it builds an AggregateInfo closed over the data type and the root type.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class AggregatedAttribute : PersistenceFrameworkCoreAttribute
    {
        public AggregatedAttribute(Type aggregateRootDataType)
        {
            this.AggregateRootDataType = Check.Argument(aggregateRootDataType, nameof(aggregateRootDataType));
        }

        public Type AggregateRootDataType
        {
            get;
        }

        internal sealed override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            // A non-null entity type means the attribute sits on an entity class rather than a
            // data holder, which is rejected.
            if (entityType != null)
            {
                throw AttributeValidOnlyForDataHolder(entityType);
            }

            CreateInstance(typeof(AggregateInfo<,>).MakeGenericType(dataType, this.AggregateRootDataType));
        }
    }
}
