/*
 * Keeps a bound list holding the items of a source list whose keys do not appear in a second list
 * of selected items, so both lists together cover the source. Removing an item here adds its
 * transformed counterpart to the selected list, and inserting one here removes the matching
 * selected entries. ListChanged events from the source and selected lists are mirrored back into
 * this list. Snapshot copies, kept in the same sort order as their lists, supply the item behind a
 * delete event's index, since the list no longer holds it. A reentrancy monitor makes handlers
 * ignore the events this class's own edits raise.
 */
namespace Jaltalia.ComponentModel
{
   using Collections.Concurrent;
   using Diagnostics;
   using Internal;
   using Jaltalia.Internal;
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Diagnostics;
   using System.Diagnostics.CodeAnalysis;
   using System.Linq;

   [DebuggerTypeProxy(typeof(Collections.Generic.CollectionDebugView<>))]
   public abstract class ComplementList<TKey, TItem, TSelectedItem> :
      SortableBindingList<TItem>,
      IList<TItem>,
      IBindingList,
      IAutoDisposable
      where TKey : IEquatable<TKey>
   {
      #region Static constructor

      /// <summary>
      /// Registry of selected-item lists already bound to a live instance, shared by all instances
      /// with the same type arguments, so one list cannot drive two complements at once.
      /// </summary>
      private static readonly WeakReferenceHashSet<BindingList<TSelectedItem>> allSelectedItems =
         new WeakReferenceHashSet<BindingList<TSelectedItem>>();

      #endregion

      #region Fields

      private readonly bool changeTrackingSupported;
      private readonly ReentrancyMonitor monitor = new ReentrancyMonitor();

      private bool disposed;
      private BindingList<TItem> allItems;
      private BindingList<TItem> allItemsSnapshot;
      private BindingList<TSelectedItem> selectedItemsSnapshot;
      private readonly IList<TSelectedItem> selectedItemsWithoutKey;
      private readonly Func<TItem, TKey> getKey;
      private readonly Func<TSelectedItem, TKey> getKeyFromSelected;

      #endregion

      #region Properties

      protected abstract TKey UnknownKey { get; }

      protected abstract TSelectedItem TransformItemToSelected(TItem item);

      protected abstract TItem TransformSelectedToItem(TSelectedItem item);

      protected BindingList<TSelectedItem> SelectedItems { get; }

      #endregion

      #region Methods

      private static void AddToAllSelectedItems(BindingList<TSelectedItem> selectedItems)
      {
         // Add returns false when the same list is already registered, which makes the second
         // constructor call fail.
         if (!allSelectedItems.Add(selectedItems))
            throw new ArgumentException(JaltaliaErrors.ListIsAlreadyInuseByOtherComplementList, nameof(selectedItems));
      }

      private static void RemoveFromAllSelectedItems(BindingList<TSelectedItem> selectedItems) =>
         allSelectedItems.Remove(selectedItems);

      #endregion

      #region Constructor

      protected ComplementList([NotNull] BindingList<TItem> allItems,
         [NotNull] BindingList<TSelectedItem> selectedItems,
         [NotNull] Func<TItem, TKey> getKey)
      {
         if (allItems == null)
            throw new ArgumentNullException(nameof(allItems));

         if (selectedItems == null)
            throw new ArgumentNullException(nameof(selectedItems));

         if (getKey == null)
            throw new ArgumentNullException(nameof(getKey));

         // Registered before anything else; the catch below unregisters it if any later step
         // throws, so a failed construction does not leave the list marked as in use.
         AddToAllSelectedItems(selectedItems);

         try
         {
            this.allItems = allItems;

            allItemsSnapshot = new SortableBindingList<TItem>(this.allItems.ToList());
            SynchronizeSort(this.allItems, allItemsSnapshot);

            SelectedItems = selectedItems;

            selectedItemsSnapshot = new SortableBindingList<TSelectedItem>(SelectedItems.ToList());
            SynchronizeSort(SelectedItems, selectedItemsSnapshot);

            selectedItemsWithoutKey = new List<TSelectedItem>();

            this.getKey = getKey;
            // Selected items are keyed by turning them back into items, so both lists share the
            // key space of getKey.
            getKeyFromSelected = item => getKey(TransformSelectedToItem(item));

            changeTrackingSupported = true;

            // Runs before the event handlers are attached, so a duplicate-key exception leaves no
            // subscriptions behind.
            InitializeContent(allItems, selectedItems);

            selectedItems.ListChanged += selectedItems_ListChanged;
            allItems.ListChanged += allItems_ListChanged;
         }
         catch
         {
            RemoveFromAllSelectedItems(selectedItems);

            throw;
         }
      }

      /// <summary>
      /// Creates a ComplementList without change tracking.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      protected ComplementList([NotNull] IEnumerable<TItem> allItems, [NotNull] 
         IEnumerable<TSelectedItem> selectedItems,
         [NotNull] Func<TItem, TKey> getKey)
      {
         if (allItems == null)
            throw new ArgumentNullException(nameof(allItems));

         if (selectedItems == null)
            throw new ArgumentNullException(nameof(selectedItems));

         // This constructor leaves SelectedItems, both snapshots and the keyless list null, and
         // IsReadOnly reports true.
         this.getKey = getKey ?? throw new ArgumentNullException(nameof(getKey));

         getKeyFromSelected = item => getKey(TransformSelectedToItem(item));

         InitializeContent(allItems, selectedItems);
      }

      #endregion

      #region ISupportDispose

      public void Dispose()
      {
         if (disposed)
            return;

         disposed = true;

         if (changeTrackingSupported)
         {
            // Only the tracking constructor registers and subscribes, so only that case has
            // anything to undo here.
            UnregisterForDelete();

            RemoveFromAllSelectedItems(SelectedItems);

            SelectedItems.ListChanged -= selectedItems_ListChanged;
            selectedItemsSnapshot = null;

            allItems.ListChanged -= allItems_ListChanged;
            allItems = null;

            allItemsSnapshot = null;
         }
      }

      private void CheckNotDisposed()
      {
         if (disposed)
            throw new ObjectDisposedException(TypeDisplayHelper.GetTypeName(GetType(), false, true));
      }

      #endregion

      #region Initialize

      private void InitializeContent(IEnumerable<TItem> all, IEnumerable<TSelectedItem> selected)
      {
         using (monitor.Enter())
         {
            // Clear and the Add below run with the monitor held, so the overrides only change this
            // list and leave SelectedItems untouched.
            Clear();

            var totalKeys = new HashSet<TKey>(all.Select(getKey));

            // Duplicate keys collapse in the set, e.g. keys A, B, A give a set of 2 against 3
            // items, and the method throws.
            if (totalKeys.Count != all.Count())
            {
               throw new InvalidOperationException(JaltaliaErrors.TotalItemsContainsDuplicates.FormatWith(
                   (allItems?.Count ?? 0) - all.Count()));
            }

            var selectedKeys = new HashSet<TKey>(selected.Select(getKeyFromSelected));

            // Only items whose key is absent from the selected keys are added, which forms the
            // complement.
            this.Add(all.Where(item => !selectedKeys.Contains(getKey(item))));

            selectedItemsWithoutKey?.Clear();
         }
      }

      /// <summary>
      /// Copies the source list's sort state onto its snapshot so that an event index from the
      /// source points at the same element in the snapshot. A sorted source with a sort property
      /// applies that sort; any other differing state removes the snapshot's sort.
      /// </summary>
      internal static void SynchronizeSort(IBindingList source, IBindingList snapshot)
      {
         if (!source.SupportsSorting)
            return;

         if (source.IsSorted == snapshot.IsSorted &&
            source.SortProperty == snapshot.SortProperty &&
            source.SortDirection == snapshot.SortDirection)
            return;

         if (source.IsSorted)
         {
            var sortProperty = source.SortProperty;

            if (sortProperty != null)
            {
               snapshot.ApplySort(sortProperty, source.SortDirection);

               return;
            }
         }

         snapshot.RemoveSort();
      }

      private void CheckItemIsPartOfAll(TKey key)
      {
         // Throws when allItems is null, as after Dispose or with the non-tracking constructor,
         // because the null-coalescing fallback is false.
         if (!(allItems?.Any(item => key.Equals(getKey(item))) ?? false))
            throw new InvalidOperationException(JaltaliaErrors.ElementIsNotPartOfTotalItems.FormatWith(key));
      }

      #endregion

      #region IList specific

      public bool IsReadOnly => !changeTrackingSupported || ((IList)SelectedItems).IsReadOnly;

      #endregion

      #region IBindingList specific

      /// <summary>
      /// Removing from this list adds to SelectedItems, so removal is allowed only when
      /// SelectedItems allows new entries.
      /// </summary>
      public bool AllowRemove => !IsReadOnly && SelectedItems.AllowNew;

      /// <summary>
      /// Adding here removes from SelectedItems, hence the check of its AllowRemove.
      /// </summary>
      public bool AllowNew => !IsReadOnly && SelectedItems.AllowRemove;

      #endregion

      #region Protected methods override

      protected override void InsertItem(Int32 index, TItem item)
      {
         CheckNotDisposed();

         base.InsertItem(index, item);

         // While the monitor is held, the insert comes from this class's own synchronisation and
         // must not touch SelectedItems again.
         if (monitor.IsBusy)
            return;

         using (monitor.Enter())
         {
            var key = getKey(item);

            CheckItemIsPartOfAll(key);

            // The snapshot is pruned by the same key so it stays aligned with SelectedItems; the
            // monitor keeps the resulting ListChanged from coming back here.
            SelectedItems.RemoveWhere(selectedItem => key.Equals(getKeyFromSelected(selectedItem)));
            selectedItemsSnapshot.RemoveWhere(selectedItem => key.Equals(getKeyFromSelected(selectedItem)));
         }
      }

      protected override void RemoveItem(Int32 index)
      {
         CheckNotDisposed();

         if (monitor.IsBusy)
         {
            base.RemoveItem(index);

            return;
         }

         var item = Items[index];
         // Count is captured so that the check below can tell whether a handler on SelectedItems
         // already removed the item while it was added there.
         var count = Count;

         using (monitor.Enter())
         {
            var selected = TransformItemToSelected(item);

            SelectedItems.Add(selected);
            selectedItemsSnapshot.Add(selected);
         }

         // If item has been removed by the service, item is gone.
         if (count != Count)
            return;

         // In case item has not been removed, clean up.
         if (item.Equals(Items[index]))
            base.RemoveItem(index);
      }

      protected override void ClearItems()
      {
         CheckNotDisposed();

         if (monitor.IsBusy)
         {
            base.ClearItems();

            return;
         }

         using (monitor.Enter())
         {
            // Every current item is moved into SelectedItems and the snapshot before the base
            // clear empties this list.
            foreach (var item in this)
            {
               var selected = TransformItemToSelected(item);

               SelectedItems.Add(selected);
               selectedItemsSnapshot.Add(selected);
            }
         }

         base.ClearItems();
      }

      #endregion

      #region 'Service' class events

      private void selectedItems_ListChanged(object sender, ListChangedEventArgs e)
      {
         CheckNotDisposed();

         if (monitor.IsBusy)
            return;

         using (monitor.Enter())
         {
            switch (e.ListChangedType)
            {
               case ListChangedType.ItemAdded:
                  HandleSelectedItemsAdded(e.NewIndex);
                  break;

               case ListChangedType.ItemDeleted:
                  HandleSelectedItemsDeleted(e.NewIndex);
                  break;

               case ListChangedType.Reset:
                  // On Reset only the sort order is copied unless SelectedItems is now empty, in
                  // which case the snapshot is cleared and every source item returns to this list.
                  SynchronizeSort(SelectedItems, selectedItemsSnapshot);

                  if (SelectedItems.Count == 0)
                  {
                     selectedItemsSnapshot.Clear();
                     InitializeContent(allItems, SelectedItems);
                  }

                  break;

               case ListChangedType.ItemChanged:
                  HandleSelectedItemsChanged(e.NewIndex);
                  break;

               case ListChangedType.ItemMoved:
               case ListChangedType.PropertyDescriptorAdded:
               case ListChangedType.PropertyDescriptorDeleted:
               case ListChangedType.PropertyDescriptorChanged:
                  return;
            }
         }
      }

      private void HandleSelectedItemsDeleted(Int32 index)
      {
         // An index the snapshot cannot hold means the two lists are out of step, so the content
         // is rebuilt from scratch.
         if (index < 0 || index >= selectedItemsSnapshot.Count)
         {
            InitializeContent(allItems, SelectedItems);
            SynchronizeSort(SelectedItems, selectedItemsSnapshot);

            return;
         }

         // The deleted element is already gone from SelectedItems, so the snapshot is the only
         // place it can still be read.
         var selected = selectedItemsSnapshot[index];

         selectedItemsSnapshot.Remove(selected);

         // A keyless entry never removed anything from this list, so there is nothing to put back.
         if (selectedItemsWithoutKey.Remove(selected))
            return;

         // Goes through the InsertItem override, which only inserts because the monitor is held.
         base.Add(TransformSelectedToItem(selected));
      }

      private void HandleSelectedItemsAdded(Int32 index)
      {
         var selected = SelectedItems[index];
         var key = getKeyFromSelected(selected);

         // An item with UnknownKey is held back until a later ItemChanged gives it a real key, and
         // it still goes into the snapshot so that indexes stay aligned.
         if (key.Equals(UnknownKey))
         {
            selectedItemsWithoutKey.Add(selected);
            selectedItemsSnapshot.Insert(index, selected);

            return;
         }

         CheckItemIsPartOfAll(key);
         this.RemoveWhere(item => key.Equals(getKey(item)));
         selectedItemsSnapshot.Insert(index, selected);
      }

      private void HandleSelectedItemsChanged(Int32 index)
      {
         var selected = SelectedItems[index];

         // Only entries still waiting for a key are of interest; other changes leave membership
         // unchanged.
         if (!selectedItemsWithoutKey.Contains(selected))
            return;

         var key = getKeyFromSelected(selected);

         if (key.Equals(UnknownKey))
            return;

         CheckItemIsPartOfAll(key);
         this.RemoveWhere(item => key.Equals(getKey(item)));
         // The snapshot slot already holds this entry from the add; the assignment keeps the same
         // position.
         selectedItemsSnapshot[index] = selected;
         selectedItemsWithoutKey.Remove(selected);
      }

      private void allItems_ListChanged(object sender, ListChangedEventArgs e)
      {
         CheckNotDisposed();

         if (monitor.IsBusy)
            return;

         // Source edits are mirrored here: added items join this list as unselected, deleted items
         // leave whichever list holds them, and Reset rebuilds both the content and the snapshot.
         // Moves and item changes are ignored.
         using (monitor.Enter())
         {
            switch (e.ListChangedType)
            {
               case ListChangedType.ItemAdded:
                  HandleAllItemsAdded(e.NewIndex);
                  break;

               case ListChangedType.ItemDeleted:
                  HandleAllItemsDeleted(e.NewIndex);
                  break;

               case ListChangedType.Reset:
                  InitializeContent(allItems, SelectedItems);
                  allItemsSnapshot = new SortableBindingList<TItem>(allItems.ToList());
                  SynchronizeSort(allItems, allItemsSnapshot);

                  break;

               case ListChangedType.ItemMoved:
               case ListChangedType.ItemChanged:
               case ListChangedType.PropertyDescriptorAdded:
               case ListChangedType.PropertyDescriptorDeleted:
               case ListChangedType.PropertyDescriptorChanged:
                  return;
            }
         }
      }

      private void HandleAllItemsDeleted(int index)
      {
         var item = allItemsSnapshot[index];

         allItemsSnapshot.Remove(item);
         // If the deleted item was unselected it sat in this list and removing it is enough;
         // otherwise its selected counterparts are removed below.
         if (base.Remove(item))
            return;

         TKey key = getKey(item);

         SelectedItems.RemoveWhere(selected => key.Equals(getKeyFromSelected(selected)));
         selectedItemsSnapshot.RemoveWhere(selected => key.Equals(getKeyFromSelected(selected)));
      }

      private void HandleAllItemsAdded(int index)
      {
         var item = allItems[index];

         // New source items start unselected; they are appended here, while the snapshot insert
         // uses the source index to keep positions aligned.
         base.Add(item);
         allItemsSnapshot.Insert(index, item);
      }

      #endregion

      #region IBindingList specific

      /// <summary>
      /// The explicit IBindingList sort members forward to the sort state inherited from
      /// SortableBindingList.
      /// </summary>
      bool IBindingList.IsSorted => IsSorted;

      PropertyDescriptor IBindingList.SortProperty => SortProperty;

      ListSortDirection IBindingList.SortDirection => SortDirection;

      #endregion
   }
}
