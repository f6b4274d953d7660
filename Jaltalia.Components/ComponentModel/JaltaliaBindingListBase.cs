namespace Jaltalia.ComponentModel
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;
	using Jaltalia.Internal;

	/// <summary>
	/// a base class for a bindable list, which will remove the item after it was IGuiEditable.ItemDeleted was called on one of its objects
	/// </summary>
	/// <typeparam name="T">type of the objects of the list</typeparam>
	public abstract class JaltaliaBindingListBase<T> : BindingList<T>, ISuspendable, IGuiEditableList
	{
		/// <summary>
		/// member for <see cref="SuspendedCount"/>
		/// </summary>
		private int suspendedCount;

		/// <summary>
		/// IsReadOnlyInGui backing property
		/// </summary>
		private bool isReadOnlyInGui;

		/// <summary>
		/// Event-backing property
		/// </summary>
		private EventHandler? dataChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="JaltaliaBindingListBase&lt;T&gt;"/> class. 
		/// </summary>
		protected JaltaliaBindingListBase()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JaltaliaBindingListBase&lt;T&gt;"/> class. 
		/// </summary>
		/// <param name="list">Copy of</param>
		protected JaltaliaBindingListBase(IList<T> list)
			: base(GetList(list))
		{
			// GetList has already rejected null before the base constructor runs, so this check is
			// never reached with null.
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			// Items that come from another JaltaliaBindingListBase are not registered again here.
			// Only other lists need their items watched for deletion.
			if (this.AutoRemoveOnDelete && !(list is JaltaliaBindingListBase<T>))
			{
				foreach (T item in list)
				{
					this.RegisterForDelete(item);
				}
			}
		}

		/// <summary>
		/// If the given list is read-only, create a copy.
		/// </summary>
		/// <param name="list">The underlying list</param>
		/// <returns>A non-readonly list</returns>
		private static IList<T> GetList(IList<T> list)
		{
			if (list == null)
			{
				throw new ArgumentNullException(nameof(list));
			}

			// A writable list is wrapped as it is, so changes go straight to the caller's list. A
			// read-only list is copied first.
			if (!list.IsReadOnly)
			{
				return list;
			}

			IList<T> result = new List<T>(list);
			return result;
		}

		/// <summary>
		/// Ob beim Löschen eines Objektes dieses automatisch aus der Liste entfernt werden soll
		/// </summary>
		protected virtual bool AutoRemoveOnDelete => true;

		/// <summary>
		/// Determines whether this instance has any item at all
		/// </summary>
		/// <returns><see langword="true"/> if this instance of <see cref="Count"/> is greater than zero (0).</returns>
#pragma warning disable CA1024 // Use properties where appropriate
		public bool Any() => this.Count > 0;
#pragma warning restore CA1024 // Use properties where appropriate

		/// <summary>
		/// Tries to get a property of the current instance by its unique identifier.
		/// </summary>
		/// <param name="predicate">The unique identifier.</param>
		/// <param name="item">The item if found.</param>
		/// <returns><see langword="true"/> if the property was found.</returns>
		public bool TryGet(Func<T, bool> predicate, [MaybeNullWhen(false), NotNullWhen(true)] out T item)
		{
			if (predicate == null)
			{
				throw new ArgumentNullException(nameof(predicate));
			}

			foreach (T candidate in this)
			{
				// Null entries are skipped, so the predicate never sees null and a true result
				// always comes with a non-null item.
				if (candidate != null && predicate(candidate))
				{
					item = candidate;
					return true;
				}
			}

			item = default!;
			return false;
		}

		/// <inheritdoc/>
		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			if (this.AutoRemoveOnDelete)
			{
				// Registered after the base insert, so the deletion listener refers to an item
				// that is already in the list.
				this.RegisterForDelete(item);
			}
		}

		/// <inheritdoc/>
		protected override void RemoveItem(int index)
		{
			if (this.AutoRemoveOnDelete)
			{
				// Unregistered before the base removal, while this[index] still refers to the item
				// being removed.
				this.UnregisterForDelete(this[index]);
			}

			base.RemoveItem(index);
		}

		/// <inheritdoc/>
		protected override void SetItem(int index, T item)
		{
			var oldItem = this[index];
			base.SetItem(index, item);
			if (this.AutoRemoveOnDelete)
			{
				this.RegisterForDelete(item);

				// The old item can still stand at another index, e.g. while SynchronizeWith reorders
				// the list, and then stays registered.
				if (!this.Contains(oldItem))
				{
					this.UnregisterForDelete(oldItem);
				}
			}
		}

		/// <summary>
		/// Wird aufgerufen, um einen Listener anzumelden, falls das Element auf "Gelöscht" gesetzt wurde
		/// </summary>
		/// <param name="item">Element das wir beobachten wollen</param>
		private void RegisterForDelete(T item) => (item as IGuiEditable)?.AddWasDeletedListener(this);

		/// <summary>
		/// Wird aufgerufen um aller Listener, die wir angemeldet hatten wieder abzumelden
		/// </summary>
		protected void UnregisterForDelete()
		{
			if (this.AutoRemoveOnDelete)
			{
				foreach (T item in this)
				{
					this.UnregisterForDelete(item);
				}
			}
		}

		/// <summary>
		/// Wird aufgerufen, um einen Listener abzumelden, falls das Element auf "Gelöscht" gesetzt wurde
		/// </summary>
		/// <param name="item">Element das wir nicht mehr beobachten wollen</param>
		private void UnregisterForDelete(T item)
			=> (item as IGuiEditable)?.RemoveWasDeletedListener(this);

		/// <summary>
		/// Applies a <see cref="ListSortDirection.Ascending"/> sort criteria to the collection.
		/// </summary>
		/// <param name="propertyName">name of the property whose value is used for sorting</param>
		public void ApplySort(string propertyName) => this.ApplySort(propertyName, ListSortDirection.Ascending);

		/// <summary>
		/// Applies a <see cref="ListSortDirection.Ascending"/> sort criteria to the collection.
		/// </summary>
		/// <param name="property">property whose value is used for sorting</param>
		public void ApplySort(IMemberInfo property)
		{
			if (property == null)
			{
				throw new ArgumentNullException(nameof(property));
			}

			this.ApplySort(property.MemberName, ListSortDirection.Ascending);
		}

		/// <summary>
		/// Applies a sort criteria to the collection.
		/// </summary>
		/// <param name="propertyName">name of the property whose value is used for sorting</param>
		/// <param name="direction">ascending or descending</param>
		/// <exception cref="ArgumentNullException"><paramref name="propertyName"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="propertyName"/> refers to a non existing property.</exception>
		public void ApplySort(string propertyName, ListSortDirection direction)
		{
			// An empty name is rejected the same way as null, with ArgumentNullException.
			if (propertyName.IsNullOrEmpty())
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			// The property name is matched case-sensitively; a name with no match throws
			// ArgumentOutOfRangeException.
			var descriptor = TypeDescriptor.GetProperties(typeof(T)).Find(propertyName, false);
			if (descriptor == null)
			{
				throw new ArgumentOutOfRangeException(nameof(propertyName));
			}

			((IBindingList)this).ApplySort(descriptor, direction);
		}

		#region ISuspendable
		/// <summary>
		/// <see cref="ISuspendable.Suspend"/>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Suspend() => this.SuspendCore();

		/// <summary>
		/// <see cref="Suspend"/>
		/// </summary>
		protected virtual void SuspendCore() => Interlocked.Increment(ref this.suspendedCount);

		/// <summary>
		/// <see cref="ISuspendable.Resume"/>
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Resume() => this.ResumeCore(true);

		/// <summary>
		/// <see cref="Resume"/>
		/// </summary>
		/// <param name="shouldRepeatSort">Wird ignoriert. Er wird nie neu sortiert, weil das für die geänderten Daten nicht benötigt wird und verlang performt.</param>
		protected virtual void ResumeCore(bool shouldRepeatSort) => Interlocked.Decrement(ref this.suspendedCount);

		/// <summary>
		/// gibt TRUE zurück, falls die Collection gerade geupdatet wird
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsSuspended => this.suspendedCount > 0;
		#endregion

		#region IGuiEditableList

		/// <inheritdoc/>
		bool IGuiEditableList.IsReadOnlyInGui
		{
			get => this.isReadOnlyInGui;

			set
			{
				if (value == this.isReadOnlyInGui)
				{
					return;
				}

				this.isReadOnlyInGui = value;
				// DataChanged is raised only on a real change, so setting the same value again is
				// silent.
				this.FireDataChanged();
			}
		}

		/// <inheritdoc/>
		event EventHandler IGuiEditableList.DataChanged
		{
			add => this.dataChanged += value;
			remove => this.dataChanged -= value;
		}

		/// <inheritdoc/>
		bool IGuiEditableList.HasErrors => this.HasErrors;

		/// <summary>
		/// Marker
		/// </summary>
		protected virtual bool HasErrors => false;

		/// <summary>
		/// Let listeners know that the list has changed.
		/// </summary>
		protected void FireDataChanged() => this.dataChanged?.Invoke(this, EventArgs.Empty);

		/// <inheritdoc/>
		void IGuiEditableList.HandleItemDeleted(IGuiEditable item)
			=> base.Remove((T)(object)item);
		#endregion
	}
}
