/*
 * Orders items topologically from "depends on" pairs. Each item has one DependencyInfo record,
 * keyed by the item, which holds the set of items it waits for. SortItems repeatedly takes the
 * first item whose set is empty, appends it to the result, and deletes it from the sorter and from
 * every other set. Sorting therefore empties the sorter, except for items caught in a cycle.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Collections.Generic;

namespace Jaltalia.Internal
{
    // https://www.codeproject.com/Articles/869059/Topological-sorting-in-Csharp
    public class DependencySorter<T>
        where T : class
    {
        private readonly DependencyInfoCollection dependencyInfoItems = new DependencyInfoCollection();

        /// <summary>
        /// Also counts items that were only added as the target of a dependency.
        /// </summary>
        public int Count => dependencyInfoItems.Count;

        public IEnumerable<T> Items => dependencyInfoItems.Select(info => info.DependentItem);

        /// <summary>
        /// The target is registered as an item too, so it shows up in the sort. Example:
        /// AddDependency(B, A) and then AddDependency(C, B) stores A{}, B{A}, C{B}, and SortItems
        /// returns A, B, C.
        /// </summary>
        public void AddDependency(T dependentItem, T dependsOnItem)
        {
            AddItem(dependsOnItem);

            if (!dependencyInfoItems.TryGetItem(dependentItem, out var dependencyInfo))
            {
                dependencyInfoItems.Add(dependencyInfo = new DependencyInfo(dependentItem));
            }

            dependencyInfo.Add(dependsOnItem);
        }

        public bool AddItem(T item)
        {
            if (dependencyInfoItems.Contains(item))
            {
                return false;
            }

            dependencyInfoItems.Add(new DependencyInfo(item));
            return true;
        }

        public IEnumerable<T> Dependencies(T item)
        {
            if (!dependencyInfoItems.TryGetItem(item, out var info))
            {
                return Enumerable.Empty<T>();
            }

            // Returns the live set, not a copy, so later AddDependency or RemoveItem calls change
            // what the caller sees.
            IEnumerable<T> dependencies = info.DependsOnList;
            return dependencies;
        }

        public void RemoveDependency(T dependentItem, T dependsOnItem)
        {
            if (dependencyInfoItems.TryGetItem(dependentItem, out var dependencyInfo))
            {
                dependencyInfo.Remove(dependsOnItem);
            }
        }

        /// <summary>
        /// Removing an item also removes it from every other item's dependency set, which can leave
        /// those items free to be sorted. An unknown item changes nothing.
        /// </summary>
        public void RemoveItem(T item)
        {
            if (dependencyInfoItems.Remove(item))
            {
                foreach (var info in dependencyInfoItems)
                {
                    info.Remove(item);
                }
            }
        }

        /// <summary>
        /// If no remaining item has an empty set, for example A depends on B and B depends on A,
        /// the loop stops. Those items are left out of the result and stay in the sorter.
        /// </summary>
        public virtual IList<T> SortItems()
        {
            IList<T> result = new List<T>(dependencyInfoItems.Count);

            while (dependencyInfoItems.Count > 0)
            {
                T info = null;

                // RemoveItem changes the collection being enumerated, so the loop must break right
                // after the first free item. Each pass of the outer while loop then enumerates
                // again.
                foreach (var entry in dependencyInfoItems)
                {
                    if (entry.DependsOnList.Count == 0)
                    {
                        result.Add(info = entry.DependentItem);
                        RemoveItem(info);
                        break;
                    }
                }

                // A null here means no free item was found in this pass, which is the cycle case.
                if (info == null)
                {
                    break;
                }
            }

            return result;
        }

        private sealed class DependencyInfo
        {
            internal T DependentItem { get; }

            internal HashSet<T> DependsOnList { get; } = new HashSet<T>();

            internal DependencyInfo(T dependentItem)
            {
                DependentItem = dependentItem;
            }

            internal void Add(T dependsOnItem)
            {
                // Uses reference comparison, so AddDependency(x, x) still registers x but gives it
                // no dependency on itself.
                if (ReferenceEquals(dependsOnItem, DependentItem))
                {
                    // don't ever add self as dependsOn
                    return;
                }

                DependsOnList.Add(dependsOnItem);
            }

            internal void Remove(T dependsOnItem) => DependsOnList.Remove(dependsOnItem);
        }

        /// <summary>
        /// Lets items be looked up, tested and removed by the item itself rather than by its
        /// wrapper record.
        /// </summary>
        private sealed class DependencyInfoCollection : JaltaliaKeyedCollection<T, DependencyInfo>
        {
            protected override T GetKeyForItem(DependencyInfo item) => item.DependentItem;
        }
    }
}
