/*
 * Creating it records the storage kind for the TEntity and TData pair through EntityInfo; the
 * object keeps no state.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class StorageKindInfo<TData, TEntity>
        where TData : class, new()
        where TEntity : class, IBusinessEntity<TData>
    {
        internal StorageKindInfo(StorageKind storageKind)
        {
            EntityInfo<TEntity, TData>.SetStorageKind(storageKind);
        }
    }
}
