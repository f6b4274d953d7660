/*
 * Auto-increment key member: it finds the highest used key among rows and sets a new key value,
 * with a padding character, on new data.
 */
using System.Collections.Generic;
using Jaltalia;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IKeyIncrementor<TData> : IMemberInfo
        where TData : class, new()
    {
        long GetMaxUsedAutoIncKey(IEnumerable<RowManager<TData>> rows);
        void SetAutoIncKey(long value, char leftPaddingChar, TData newData);
    }
}
