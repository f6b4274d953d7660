/*
 * Creating it passes the attribute's member and reference names to the entity's EntityInfo as a
 * validate-on-change rule; no state is kept.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class ValidationInfo<TEntity, TData>
        where TEntity : class, IBusinessEntity<TData>
        where TData : class, new()
    {
        public ValidationInfo(ValidateOnChangeAttribute attribute)
        {
            EntityInfo<TEntity, TData>.Instance.AddValidateOnChange(attribute.MemberName, attribute.ReferenceName);
        }
    }
}
