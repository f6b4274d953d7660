/*
 * Creating it sets HasUnlimitedLocks on PersistenceInfo<TData> to true; it keeps no state.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class UnlimitedLocksInfo<TData> where TData : class, new()
    {
        internal UnlimitedLocksInfo()
        {
            PersistenceInfo<TData>.HasUnlimitedLocks = true;
        }
    }
}
