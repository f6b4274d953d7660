/*
 * Salt field metadata: GetSalt may return null, while GetOrCreateSalt on an entity returns a
 * non-null string.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface ISaltStringMemberInfo<TData> : IFieldInfo where TData : class, new()
    {
        string? GetSalt(TData data);
        string GetOrCreateSalt<TEntity>(TEntity entity) where TEntity : BusinessEntity<TEntity, TData>, new();
    }
}
