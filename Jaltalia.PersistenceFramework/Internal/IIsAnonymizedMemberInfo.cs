/*
 * Field metadata that reports whether the value in a given data object is anonymized.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IIsAnonymizedMemberInfo<TData> : IFieldInfo
    {
        bool IsAnonymized(TData data);
    }
}
