/*
 * Runs a query and returns at most about maxRecords rows, optionally dropping rows the caller may
 * not view.
 */
using Jaltalia.Security;

using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.PersistenceFramework
{
    public static class PermissionExtensions
    {
        public static IList<TEntity> ToList<TEntity>(this IQueryable<TEntity> query, bool shouldFilterByPermissions, int maxRecords, System.Action<IList<TEntity>> loadLists = null)
        {
            if (shouldFilterByPermissions)
            {
                var filteredItems = new List<TEntity>();
                var skipItems = 0;

                // With maxRecords of zero the loop never runs and an empty list is returned.
                while (filteredItems.Count < maxRecords)
                {
                    // Pages through the query; with maxRecords 10 the reads cover rows 0-9, then
                    // 10-19, until a short page shows the data has run out.
                    var items = query.Skip(skipItems).Take(maxRecords).ToList();
                    // Runs before the permission check, so related lists are loaded for the whole
                    // page.
                    loadLists?.Invoke(items);

                    filteredItems.Add(items.Where(item => PermissionContext.HasEntityPermission(item, EntityPermission.View)));

                    if (items.Count < maxRecords)
                        break;

                    skipItems += maxRecords;
                }

                return filteredItems;
            }
            else
                return query.Take(maxRecords).ToList();
        }
    }
}
