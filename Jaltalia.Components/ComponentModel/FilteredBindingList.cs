namespace Jaltalia.ComponentModel
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using Jaltalia.Collections.Generic;
	using Jaltalia.ComponentModel.Internal;
	using Jaltalia.Diagnostics;
	using Jaltalia.Internal;
	using Jaltalia.Reflection;
	using Jaltalia.Security;
	using Jaltalia.Security.Internal;

	/// <summary>
	/// Implementation of the <see cref="IList{T}"/> interface of an other
	/// <see cref="BindingList{T}"/> with an <see cref="IRefreshable"/> interface.
	/// </summary>
	/// <typeparam name="T">Die Art der Elemente in der Liste</typeparam>
#pragma warning disable SA1402 // File may only contain a single type
	[DebuggerTypeProxy(typeof(CollectionDebugView<>))]
	[DebuggerDisplay("FilteredList of {TypeDisplay}, Count = {Count}")]
	public class FilteredBindingList<T> : JaltaliaBindingListBase<T>,
		IList<T>,
		IBindingList,
		INotifyPropertyChanged,
		ISupportsPermissions,
		IAutoDisposable,
		IDisposable,
		IRefreshable
#pragma warning restore SA1402 // File may only contain a single type
	{
		/// <summary>
		/// Logger
		/// </summary>
		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(FilteredBindingList<T>));

		/// <summary>
		/// Reentrancy monitor, because of conflicts to "BindingList|AllowSort"
		/// </summary>
		private readonly ReentrancyMonitor monitor = new ReentrancyMonitor();

		/// <summary>
		/// Liste, die wir zeitlich verzögert aktualisieren wollen
		/// </summary>
		private BindingList<T> list;

		/// <summary>
		/// Liste, die optional gui-editierbar ist (z.B. für ReadOnly oder Commands)
		/// </summary>
		private IGuiEditableList? guiList;

		/// <summary>
		/// Filter
		/// </summary>
		private Func<T, bool>? filter;

		/// <summary>
		/// is the filter active?
		/// </summary>
		private bool isFiltered;

		/// <summary>
		/// should we dispose the list?
		/// </summary>
		private readonly bool canBeDisposed;

		/// <summary>
		/// were we in InnerList.RemoveItem? (for <see cref="ReentrancyMonitor"/>)
		/// </summary>
		private bool isInInnerListRemoveItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="FilteredBindingList&lt;T&gt;"/>-class.
		/// </summary>
		/// <param name="list">base bindings list</param>
		/// <param name="filter">filter delegate</param>
		/// <param name="isFiltered">is the flter active</param>
		/// <param name="canBeDisposed"><see langword="false"/> don't dispose the underlying binding list</param>
		public FilteredBindingList(BindingList<T> list, Func<T, bool> filter, bool isFiltered = true, bool canBeDisposed = true)
		{
			// Logs before the null checks, so a null list or filter is still logged once before
			// the exception is thrown.
			logger.DebugFormat("ctor.start: {0}, {1}, {2}", list, filter, isFiltered);

			// make sure that the parameters are not null
			this.list = list ?? throw new ArgumentNullException(nameof(list));
			this.filter = filter ?? throw new ArgumentNullException(nameof(filter));

			// use the filter if condition is true
			this.isFiltered = isFiltered;
			this.canBeDisposed = canBeDisposed;

			// Subscribes before the first Refresh, so changes made to the source while the view is
			// being built are not missed.
			this.list.ListChanged += this.SourceListChanged;

			// Only sources that are IGuiEditableList forward DataChanged; for any other source,
			// guiList stays null and HasErrors falls back to the base value.
			this.guiList = list as IGuiEditableList;
			if (this.guiList != null!)
			{
				this.guiList.DataChanged += this.SourceListDataChanged;
			}

			// Fills the view from the source. If the source is already suspended through this
			// view's own count, nothing is loaded until ResumeCore refreshes.
			this.Refresh();

			logger.DebugFormat("ctor.end: {0}, {1}, {2}", list, filter, isFiltered);
		}

		/// <summary>
		/// Cleanup
		/// </summary>
		public void Dispose()
		{
			// With canBeDisposed false, Dispose does nothing at all: the view stays subscribed to
			// the source and WasDisposed stays false.
			if (!this.canBeDisposed || this.WasDisposed)
			{
				return;
			}

			// Runs inside the monitor so the Clear below only empties this view; ClearItems sees
			// IsBusy and does not clear the source list.
			using (this.monitor.Enter())
			{
				if (this.list != null)
				{
					this.list.ListChanged -= this.SourceListChanged;
				}

				if (this.guiList != null)
				{
					this.guiList.DataChanged -= this.SourceListDataChanged;
				}

				this.Clear();

				// Set after Clear, because ClearItems calls CheckDisposed and would throw if this
				// were already true.
				this.WasDisposed = true;

				this.list = null!;
				this.guiList = null;
				this.filter = null!;
			}

			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Basic type name
		/// </summary>
		private static string TypeDisplay => TypeDisplayHelper.GetShortTypeName(typeof(T));

		/// <summary>
		/// Was the list already disposed
		/// </summary>
		public bool WasDisposed { get; private set; }

		/// <inheritdoc/>
		public bool IsReadOnly => this.WasDisposed || ((System.Collections.IList)this.list).IsReadOnly;

		/// <inheritdoc/>
		public bool AllowRemove => !this.IsReadOnly && this.list.AllowRemove;

		/// <inheritdoc/>
		public bool AllowNew => !this.IsReadOnly && this.list.AllowNew;

		/// <summary>
		/// Raised when a property has changed
		/// </summary>
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Adds a new item to the end of the collection.
		/// </summary>
		/// <returns>
		/// The item that was added to the collection.
		/// </returns>
		protected override object AddNewCore()
		{
			this.CheckDisposed();
			// Reflection calls the source's own AddNewCore, so the new item is created and added
			// by the source; the view only raises AddingNew for it.
			var result = this.list.Invoke<object>("AddNewCore", Array.Empty<object>());
			this.OnAddingNew(new AddingNewEventArgs(result));
			return result;
		}

		/// <summary>
		/// Check if this object was already disposed
		/// </summary>
		private void CheckDisposed()
		{
			if (this.WasDisposed)
			{
				throw new ObjectDisposedException(this.GetType().GetShortTypeNameWithParameters());
			}
		}

		/// <summary>
		/// Removes all elements from the collection.
		/// </summary>
		protected override void ClearItems()
		{
			this.CheckDisposed();
			// Busy means the change came from inside this view, such as Refresh or Dispose, so
			// only the local copy is changed and the source is left alone.
			if (this.monitor.IsBusy)
			{
				logger.Debug("ClearItems: exit");
				base.ClearItems();
				return;
			}

			using (this.monitor.Enter())
			{
				logger.Debug("ClearItems: list.Clear()");
				this.list.Clear();
			}

			base.ClearItems();
		}

		/// <summary>
		/// Inserts an item at a specified index.
		/// </summary>
		/// <param name="index">
		/// Der Index der betreffenden Stelle, an der das Element eingefügt oder neu definiert werden soll.
		/// </param>
		/// <param name="item">Das einzufügende Element</param>
		protected override void InsertItem(int index, T item)
		{
			this.CheckDisposed();
			if (this.monitor.IsBusy)
			{
				logger.Debug("InsertItem: exit");
				base.InsertItem(index, item);
				return;
			}

			using (this.monitor.Enter())
			{
				logger.DebugFormat("InsertItem busy: Add({0})", item);
				// Always appends to the source, whatever the index. The source's event is ignored
				// while busy, so the view has to update itself afterwards.
				this.list.Add(item);
			}

			// If the item is already in the view, inserting would give a duplicate. A full Refresh
			// rebuilds the view from the source instead.
			if (!this.Contains(item))
			{
				base.InsertItem(index, item);
			}
			else
			{
				this.Refresh();
			}
		}

		/// <summary>
		/// Removes an item at a specified index.
		/// </summary>
		/// <param name="index">
		/// Der Index des Elements, an dem eine Aktion ausgeführt werden soll.
		/// </param>
		protected override void RemoveItem(int index)
		{
			this.CheckDisposed();
			if (this.monitor.IsBusy)
			{
				logger.DebugFormat("RemoveItem busy: Item [{0}]", index);
				base.RemoveItem(index);
				return;
			}

			// Item and count are captured first, because removing from the source can change this
			// view before control comes back here.
			var item = this.Items[index];
			var countBefore = this.Count;

			using (this.monitor.Enter())
			{
				logger.DebugFormat("RemoveItem: list.Remove(Items[{0}])", index);
				try
				{
					// This flag lets OnListChanged pass events through during the source removal,
					// even though the monitor is busy.
					this.isInInnerListRemoveItem = true;
					this.list.Remove(item);
				}
				finally
				{
					this.isInInnerListRemoveItem = false;
				}
			}

			// Removes locally only if the view did not already shrink while the source removed the
			// item. With the same count and the same item at that index, the view has not changed.
			if (countBefore == this.Count && Equals(item, this.Items[index]))
			{
				base.RemoveItem(index);
			}
		}

		/// <summary>
		/// Notifies clients that a property value has changed.
		/// </summary>
		/// <param name="e">
		/// Ein <see cref="ListChangedEventArgs"/>, das Daten für das Ereignis
		/// enthält.
		/// </param>
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			this.CheckDisposed();
			// Events raised while busy are swallowed, so a Refresh shows up as one ResetBindings;
			// those raised during a source removal are still passed on.
			if (!this.monitor.IsBusy || this.isInInnerListRemoveItem)
			{
				base.OnListChanged(e);
			}
		}

		/// <summary>
		/// Source has changed
		/// </summary>
		/// <param name="sender">source</param>
		/// <param name="e">parameter</param>
		private void SourceListChanged(object sender, ListChangedEventArgs e)
		{
			if (this.WasDisposed)
			{
				// Event kam über verlorene Referenz -> ignorieren
				return;
			}

			// A busy monitor means this view is itself changing the source, and the view updates
			// itself for that change.
			if (this.monitor.IsBusy)
			{
				logger.Debug("SourceListChanged busy: exit");
				return;
			}

			if (this.MustRefresh(e))
			{
				this.Refresh();
			}
		}

		/// <summary>
		/// Source list has changed its internal data
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event parameters</param>
		private void SourceListDataChanged(object sender, EventArgs e) => this.FireDataChanged();

		/// <summary>
		/// Check if it might be necessary to refresh us.
		/// </summary>
		/// <param name="e">parameters</param>
		/// <returns>should we refresh?</returns>
		private bool MustRefresh(ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemChanged:
					var changedItem = this.list[e.NewIndex];
					// Refreshes only when filter result and presence differ. For example, an item
					// that now passes but is not in the view gives true ^ false, so the view
					// refreshes.
					return this.filter!(changedItem) ^ this.Contains(changedItem);

				case ListChangedType.ItemAdded:
				case ListChangedType.ItemMoved:
					// Additions and moves matter only for items the filter accepts. Rejected items
					// are never shown, so they cannot change the view.
					return this.filter!(this.list[e.NewIndex]);

				case ListChangedType.ItemDeleted:
					return true;

				default:/* ListChangedType.Reset, ListChangedType.PropertyDescriptorAdded, ListChangedType.PropertyDescriptorChanged, ListChangedType.PropertyDescriptorDeleted*/
					return true;
			}
		}

		/// <summary>
		/// Raise the <see cref="PropertyChanged"/> event
		/// </summary>
		/// <param name="propertyName">The name of the property that changed</param>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			logger.DebugFormat("OnPropertyChanged: {0}", propertyName);
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <inheritdoc/>
		public void Refresh()
		{
			this.CheckDisposed();

			// While suspended, refreshes are skipped entirely; ResumeCore makes up for this with a
			// Refresh.
			if (this.IsSuspended)
			{
				return;
			}

			if (this.monitor.IsBusy)
			{
				// Refreshing while busy still works, but events from the nested change are dropped
				// by OnListChanged.
				logger.Warn("Refresh wurde aus einem monitor.Enter() heraus aufgerufen -> Fehler, Events kommen u.U. nicht an");
			}

			logger.DebugFormat("Refresh.start - BusyCount: {0}, Count: {1}", this.monitor.BusyCount, this.Count);

			using (this.monitor.Enter())
			using (new NoListChangedOperation<T>(this))
			{
				// With the filter on, the filtered items are copied into a snapshot; with it off,
				// the source list itself is used.
				IList<T> visibleItems = this.isFiltered
					? this.list!.Where(this.filter!).ToList()
					: this.list!;
				this.SynchronizeWith(visibleItems, this.IsSortedCore);
			}

			// Called after the monitor is released, otherwise OnListChanged would swallow the
			// reset event.
			this.ResetBindings();

			logger.DebugFormat("Refresh.end - BusyCount: {0}, Count: {1}", this.monitor.BusyCount, this.Count);
		}

		/// <summary>
		/// Is the filter active?
		/// </summary>
		public bool IsFiltered
		{
			get => this.isFiltered;

			set
			{
				this.CheckDisposed();
				logger.DebugFormat("IsFiltered.set - old: {0}, new: {1}", this.isFiltered, value);
				if (value == this.isFiltered)
				{
					return;
				}

				this.isFiltered = value;
				// Listeners hear about the change before the contents are rebuilt.
				this.OnPropertyChanged();

				this.Refresh();
			}
		}

		#region Security

		/// <summary>
		/// Returns <see langword="true"/> if the underlying inner list is also an <see cref="ISupportsPermissions"/>.
		/// </summary>
		bool ISupportsPermissions.IsSupported => !this.WasDisposed && ((this.list as ISupportsPermissions)?.IsSupported ?? false);

		/// <summary>
		/// The entity type of the underlying list.
		/// </summary>
		Type ISupportsPermissions.EntityType => !this.WasDisposed ? (this.list as ISupportsPermissions)?.EntityType : null;

		/// <summary>
		/// Determines if the specified permission is met, based on the configuration.
		/// </summary>
		/// <param name="permission">The <see cref="EntityPermission"/> that is verified.</param>
		/// <returns><see langword="true"/> if the underlying inner list is an <see cref="ISupportsPermissions"/> and has the permission, otherwise <see langword="false"/>.</returns>
		bool ISupportsPermissions.HasEntityPermission(EntityPermission permission) => ((ISupportsPermissions)this).IsSupported && ((ISupportsPermissions)this.list).HasEntityPermission(permission);
		#endregion

		/// <inheritdoc/>
		protected override void SuspendCore()
		{
			// The view's own count goes up before the source is suspended; ResumeCore undoes this
			// in the reverse order.
			base.SuspendCore();
			(this.list as ISuspendable)?.Suspend();
		}

		/// <inheritdoc/>
		protected override void ResumeCore(bool shouldRepeatSort)
		{
			base.ResumeCore(shouldRepeatSort);
			(this.list as ISuspendable)?.Resume();
			// The source is resumed first, so this Refresh reads its final state.
			this.Refresh();
		}

		/// <inheritdoc/>
		protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
		{
			this.CheckDisposed();
			// Ignores sort requests made while busy, which prevents recursion between this view
			// and the source's sort.
			if (this.monitor.IsBusy)
			{
				return;
			}

			using (this.monitor.Enter())
			{
				((IBindingList)this.list).ApplySort(prop, direction);
			}

			this.Refresh();
		}

		/// <inheritdoc/>
		protected override void RemoveSortCore()
		{
			this.CheckDisposed();
			((IBindingList)this.list).RemoveSort();
		}

		/// <inheritdoc/>
		protected override bool IsSortedCore => !this.WasDisposed && ((IBindingList)this.list).IsSorted;

		/// <inheritdoc/>
		protected override ListSortDirection SortDirectionCore
			=> !this.WasDisposed ? ((IBindingList)this.list).SortDirection : ListSortDirection.Ascending;

		/// <inheritdoc/>
		protected override PropertyDescriptor SortPropertyCore
			=> !this.WasDisposed ? ((IBindingList)this.list).SortProperty : null!;

		/// <inheritdoc/>
		protected override bool SupportsSortingCore => !this.WasDisposed && ((IBindingList)this.list).SupportsSorting;

		/// <inheritdoc/>
		protected sealed override bool HasErrors => this.guiList?.HasErrors ?? base.HasErrors;
	}
}
