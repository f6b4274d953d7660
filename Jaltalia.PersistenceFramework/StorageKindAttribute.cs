/*
 * Inheritable class attribute giving a storage kind. It requires an entity class and builds a
 * StorageKindInfo over both the data type and the entity type.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class StorageKindAttribute : PersistenceFrameworkCoreAttribute
    {
        public StorageKindAttribute(StorageKind storageKind)
        {
            this.StorageKind = storageKind;
        }

        public StorageKind StorageKind
        {
            get;
        }

        internal sealed override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            // A null entity type means a data holder, which is rejected with an error naming the
            // attribute and the data type.
            if (entityType == null)
            {
                throw ExceptionBuilder.InvalidOperation(InternalErrors.AttributeNotAllowed, GetType().Name, dataType.Name);
            }

            CreateInstance(typeof(StorageKindInfo<,>).MakeGenericType(dataType, entityType), this.StorageKind);
        }
    }
}
