/*
 * Checks that entityType is not null, then hands it to the internal helper lookup.
 */
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    public static class QueryHelper
    {
        public static IQueryHelper GetHelper(System.Type entityType) => DataContextHelper.GetHelper(JaltaliaAssert.IsNotNull(entityType, nameof(entityType)));
    }
}
