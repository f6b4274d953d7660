/*
 * Creating it registers the instance with PersistenceInfo<TData>; it holds no state.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class SetupPersistenceInfo<TData> where TData : class, new()
    {
        internal SetupPersistenceInfo()
        {
            PersistenceInfo<TData>.Add(this);
        }
    }
}
