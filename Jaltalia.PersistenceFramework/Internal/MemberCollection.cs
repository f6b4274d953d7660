using Jaltalia.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>
    /// Member infos keyed by their member name.
    /// </summary>
    internal sealed class MemberCollection<T> : JaltaliaKeyedCollection<string, T> where T : IMemberInfo
    {
        protected override string GetKeyForItem(T item) => item.MemberName;
    }
}
