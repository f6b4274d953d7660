/*
 * Binding list that sorts its items in place by one property descriptor and keeps them sorted as
 * they change. ApplySortCore sorts and records the property and direction; OnListChanged then asks
 * MustRepeatSort whether a change broke the order and, if so, RepeatSort applies the same sort
 * again. sortMonitor serializes sorts and, while RepeatSort holds it, keeps the Reset raised by
 * that sort from starting another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.ComponentModel.Internal;

namespace Jaltalia.ComponentModel;

[DebuggerTypeProxy(typeof(CollectionDebugView<>))]
[DebuggerDisplay("SortableList of {TypeDisplay}, Count = {Count}")]
public class SortableBindingList<T> : JaltaliaBindingListBase<T>
{
    private static string TypeDisplay { get { return TypeDisplayHelper.GetShortTypeName(typeof(T)); } }
    private readonly ReentrancyMonitor sortMonitor = new();

    public SortableBindingList()
    {
    }

    public SortableBindingList(IList<T> list)
        : base(list)
    {
    }

    private ListSortDirection sortDirection;
    private PropertyDescriptor? sortProperty;

    protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
    {
        if (prop == null) throw new ArgumentNullException(nameof(prop));

        lock (sortMonitor)
        {
            // An identical sort already in place is skipped; RepeatSort clears IsSorted first so
            // this check does not block a needed re-sort.
            if (IsSorted && sortDirection == direction && sortProperty == prop)
                return;

            if (Count > 1)
            {
                // A List<T> store is sorted in place; any other IList<T> is sorted as an array
                // copy, then cleared and handed the sorted copy through Add.
                if (Items is List<T> items)
                {
                    items.Sort(new FastPropertyComparer<T>(prop, direction));
                }
                else
                {
                    var source = Items.ToArray();
                    Array.Sort(source, new FastPropertyComparer<T>(prop, direction));
                    Items.Clear();
                    Items.Add(source);
                }
            }

            IsSorted = true;
            sortDirection = direction;
            sortProperty = prop;
        }
        // Runs outside the lock but, when reached from RepeatSort, still inside its sortMonitor
        // scope, so OnListChanged ignores the resulting Reset.
        ResetBindings();
    }

    protected override void RemoveSortCore()
    {
        IsSorted = false;
        sortProperty = null;
        ResetBindings();
    }

    protected override void OnListChanged(ListChangedEventArgs e)
    {
        if (e == null) throw new ArgumentNullException(nameof(e));

        base.OnListChanged(e);

        // A deletion cannot break the order, and changes during a sort, while unsorted or while
        // suspended are left alone; ResumeCore can re-sort after a suspension.
        if (e.ListChangedType == ListChangedType.ItemDeleted 
            || sortMonitor.IsBusy 
            || sortProperty == null
            || !IsSorted
            || IsSuspended)
            return;

        if (MustRepeatSort(e))
            RepeatSort();
    }

    /// <summary>
    /// Only an ItemChanged on the sort property, in a List&lt;T&gt; at a valid index, is checked
    /// cheaply against its neighbours; adds, moves, resets and changes without a descriptor always
    /// re-sort. E.g. ascending prices 1, 5, 9 with the middle set to 10: list[1]=10 &gt; list[2]=9,
    /// so true; set to 7, order holds and false.
    /// </summary>
    private bool MustRepeatSort(ListChangedEventArgs e)
    {
        if (e.ListChangedType != ListChangedType.ItemChanged || e.PropertyDescriptor is null)
        {
            return true;
        }
        // A change to any other property cannot affect the order; names compare
        // case-insensitively.
        if (!StringComparer.OrdinalIgnoreCase.Equals(e.PropertyDescriptor.Name, sortProperty?.Name))
            return false;

        if (Items is not List<T> list)
        {
            return true;
        }

        if (e.NewIndex < 0 || e.NewIndex >= list.Count)
        {
            return true;
        }

        var comparer = new FastPropertyComparer<T>(sortProperty!, sortDirection);

        if (e.NewIndex > 0 && comparer.Compare(list[e.NewIndex - 1], list[e.NewIndex]) > 0)
            return true;

        if (e.NewIndex + 1 < list.Count && comparer.Compare(list[e.NewIndex], list[e.NewIndex + 1]) > 0)
            return true;

        return false;
    }

    private void RepeatSort()
    {
        if (IsSuspended || sortMonitor.IsBusy || !IsSorted)
            return;
        if (sortProperty != null)
        {
            using (sortMonitor.Enter())
            {
                // Clearing IsSorted defeats ApplySortCore's early return for an unchanged property
                // and direction.
                IsSorted = false;
                ((IBindingList)this).ApplySort(sortProperty, sortDirection);
            }
        }
    }

    protected override bool IsSortedCore
    {
        get { return IsSorted; }
    }

    public bool IsSorted { get; private set; }

    protected override ListSortDirection SortDirectionCore
    {
        get { return sortDirection; }
    }

    public ListSortDirection SortDirection { get { return SortDirectionCore; } }

    protected override PropertyDescriptor? SortPropertyCore
    {
        get { return sortProperty; }
    }

    public PropertyDescriptor? SortProperty { get { return SortPropertyCore; } }

    protected override bool SupportsSortingCore
    {
        get { return true; }
    }

    protected override void ResumeCore(bool shouldRepeatSort)
    {
        base.ResumeCore(shouldRepeatSort);
        // Re-sorts once after resuming when asked, covering changes OnListChanged skipped while
        // suspended.
        if (shouldRepeatSort)
            RepeatSort();
    }
}
