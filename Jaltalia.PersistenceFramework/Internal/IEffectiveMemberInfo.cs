/*
 * Member metadata that can test for, read and reset a member's default value on a given entity.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    public interface IEffectiveMemberInfo<in TEntity> : IMemberInfo
        where TEntity : IBusinessEntity
    {
        bool HasDefaultValue(TEntity entity);
        object GetDefaultValue(TEntity entity);
        void Clear(TEntity entity);
    }
}
