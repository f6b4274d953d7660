/*
 * Presents a row list of `TData` records as a bindable list of `TEntity` business entities and
 * keeps the two in step. The constructor loads one entity per member row and registers the list
 * with its context. Later row-list notifications arrive through `RowListChanged`, or through a
 * rollback in `OnDataContextNotification`, and are applied while suspended with `synchronized`
 * cleared, so no aggregate lock is taken and their change events merge into one pending event that
 * `ResumeCore` replays. Edits made by callers go through the `InsertItem`, `RemoveItem` and
 * `SetItem` overrides, which take the aggregate lock and may delete removed entities. A lazily
 * built entity-to-index map speeds up lookups in lists of more than ten items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Jaltalia.ComponentModel;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework.Diagnostics;
using Jaltalia.Reflection;

namespace Jaltalia.PersistenceFramework.Internal
{
  /// <summary>
  /// For internal use only
  /// </summary>
  [DebuggerTypeProxy(typeof(EntityListDebugView<,>))]
  [DebuggerDisplay("List of {TypeDisplay}, Count = {Count}")]
  internal sealed class EntityListImplementation<TEntity, TData> :
    BusinessEntityList<TEntity>,
    IBusinessEntityList<TData>
    where TEntity : class, IBusinessEntity<TData>
    where TData : class, new()
  {
    /// <summary>
    /// Weak references to the references told about each list change; the set is created on first
    /// add, and every access locks on the `Lazy` wrapper.
    /// </summary>
    private readonly Lazy<HashSet<Jaltalia.Internal.WeakReference<IReference>>> referenceUsages = new Lazy<HashSet<Jaltalia.Internal.WeakReference<IReference>>>();
    private RowListManager<TData> rowList;
    private DataContextBase listContext;
    /// <summary>
    /// Change event held back while the list is suspended: either the first event, or a `Reset`
    /// once a second event arrives.
    /// </summary>
    private ListChangedEventArgs pendingEventArgs;
    /// <summary>
    /// Stays false until the constructor ends, so the initial loading inserts skip the lock, the
    /// allow checks and entity initialisation in `InsertItem`.
    /// </summary>
    private readonly bool constructed;
    private bool contextDisposed;
    /// <summary>
    /// False while row-list or rollback changes are being replayed; `DoAcquireLock` then returns
    /// true without touching the aggregate root.
    /// </summary>
    private bool synchronized;

    internal EntityListImplementation(DataContextBase listContext, RowListManager<TData> rowList, IReferenceRoot referenceRoot)
    {
      Check.Context(listContext);
      Check.Argument(rowList, nameof(rowList));
      Check.Argument(referenceRoot, nameof(referenceRoot));
      this.listContext = listContext;
      Root = referenceRoot;
      // Entities live in the list's own context only when the root asks for it; otherwise they
      // come from the tenant's read-only context.
      EntityContext = referenceRoot.EntitiesInListContext
                        ? this.listContext
                        : listContext.TenantInfo.ReadOnlyContext;
      // The initial `Add` calls queue a pending event, which the null assignment below throws
      // away, so building the list raises no `ListChanged`.
      Suspend();
      this.rowList = rowList;
      ((List<TEntity>) Items).Capacity = rowList.Count;
      foreach (var r in rowList)
        this.AddRow(r);
      // Computed after loading, because `AllowNewCore` depends on `Count` for single-valued roots.
      AllowEdit = this.AllowEditCore();
      AllowNew = this.AllowNewCore();
      AllowRemove = !IsReadOnly;
      pendingEventArgs = null;
      this.listContext.Add(this);
      if (referenceRoot.AggregateRoot != null)
        referenceRoot.AggregateRoot.DataChanged += (dummySender, dummyEventArgs) => this.FireDataChanged();
      Resume();
      constructed = synchronized = true;
    }

    /// <summary>
    /// Null means not built or stale. It is rebuilt on demand by `IndexByEntity` and dropped on
    /// every reset.
    /// </summary>
    private Dictionary<TEntity, int> indexByEntity;

    private Dictionary<TEntity, int> IndexByEntity
    {
      get
      {
        if (indexByEntity == null)
        {
          indexByEntity = new Dictionary<TEntity, int>();
          int i = 0;
          foreach (TEntity entity in this)
            indexByEntity.Add(entity, i++);
        }
        return indexByEntity;
      }
    }

    /// <summary>
    /// Sub-key comparison follows the case sensitivity of the last primary-key column.
    /// </summary>
    protected sealed override bool IsSubKeyCaseSensitive => PersistenceInfo<TData>.PrimaryKey.Last().IsCaseSensitive;

    protected sealed override bool HasErrors =>
      this.UnlockedAny(entity => !((IDataErrorInfo) entity).Error.IsNullOrEmpty());

    public bool IsContextDisposed => contextDisposed || listContext == null || listContext.IsDisposed;
    public bool IsContextLocked => Root?.AggregateRoot?.IsContextLocked == true;

    /// <summary>
    /// `IsContextDisposed` is tested first, so `listContext` is never dereferenced after it has
    /// been cleared.
    /// </summary>
    public sealed override bool IsReadOnly =>
      IsContextDisposed ||
      listContext.IsReadOnly ||
      EntityInfo<TEntity, TData>.IsReadOnly ||
      (Root.AggregateRoot != null && Root.AggregateRoot.IsReadOnly);

    private bool AllowEditCore() => Root.EntitiesInListContext && !IsReadOnly;

    /// <summary>
    /// Adding needs an editable list whose removals delete, a root that is an aggregate member or
    /// has no aggregate root, and room in a single-valued reference. For example, a single
    /// reference already holding one entity gives false.
    /// </summary>
    private bool AllowNewCore() =>
      AllowEditCore() &&
      Root.DeleteOnRemove &&
      (Root.IsAggregateMember || Root.AggregateRoot == null) &&
      (!Root.IsSingle || Count == 0);

    internal IReferenceRoot Root { get; }

    internal DataContextBase EntityContext { get; private set; }

    /// <summary>
    /// Copies the set under the lock so that callbacks run without holding it and may add or remove
    /// usages themselves.
    /// </summary>
    private IEnumerable<Jaltalia.Internal.WeakReference<IReference>> ReferenceUsagesSnapshot
    {
      get
      {
        if (!referenceUsages.IsValueCreated)
          return Enumerable.Empty<Jaltalia.Internal.WeakReference<IReference>>();
        lock (referenceUsages)
          return referenceUsages.Value.ToList();
      }
    }

    /// <summary>
    /// Can run only once. The `Interlocked.Exchange` lets just one caller see and detach the
    /// context. `base.ClearItems` bypasses the override, so no lock, allow check or deletion
    /// happens here.
    /// </summary>
    internal void ReleaseContext()
    {
      if (contextDisposed)
        return;
      rowList?.Remove(this);
      contextDisposed = true;
      Interlocked.Exchange(ref listContext, null)?.Remove(this);
      base.ClearItems();
    }

    /// <summary>
    /// True if any row in the list changed or any entity reports a change; the shared set is passed
    /// down so each entity is checked once.
    /// </summary>
    internal bool WasModified(HashSet<IBusinessEntity> alreadyCheckedEntities) =>
      HasChanges ||
      UnlockedAny(entity => ((IBusinessEntity) entity).WasModifiedInternal(alreadyCheckedEntities));

    internal void AddReferenceUsage(IReference referenceUsage)
    {
      lock (referenceUsages)
        referenceUsages.Value.Add(new Jaltalia.Internal.WeakReference<IReference>(referenceUsage));
    }

    internal void RemoveReferenceUsage(IReference referenceUsage)
    {
      lock (referenceUsages)
        referenceUsages.Value.Remove(new Jaltalia.Internal.WeakReference<IReference>(referenceUsage));
    }

    /// <summary>
    /// Lists of ten or fewer items with no index built yet are scanned linearly; larger lists build
    /// the map on first use.
    /// </summary>
    public new bool Contains(TEntity entity)
    {
      if (entity == null)
        return false;
      if (Count <= 10 && indexByEntity == null)
        return base.Contains(entity);
      return IndexByEntity.ContainsKey(entity);
    }

    /// <summary>
    /// Map entries can be stale because inserts and removals don't shift the other indexes. For
    /// example, [A,B] maps A to 0; after C is inserted at 0, `Items[0]` is C, so the map is rebuilt
    /// and A is found at 1.
    /// </summary>
    public new int IndexOf(TEntity entity)
    {
      if (entity == null)
        return -1;
      if (Count <= 10 && indexByEntity == null)
        return base.IndexOf(entity);
      if (!IndexByEntity.TryGetValue(entity, out int index))
        return -1;
      if (index < Count && ReferenceEquals(Items[index], entity))
        return index;
      indexByEntity = null;
      return IndexByEntity.TryGetValue(entity, out index) ? index : -1;
    }

    /// <summary>
    /// Creates the data, applies the row list's initial values, and lets `AddingNew` handlers
    /// supply the entity; otherwise the event args create it. The entity's row is then placed in
    /// the row list, and the entity is returned without being put into `Items` here.
    /// </summary>
    internal sealed override TEntity InternalAddNew(Type concreteType, object[] subKeys, bool checkAllowNew = true)
    {
      listContext.CheckWritable();
      EntityContext.CheckWritable();
      if (subKeys != null)
      {
        foreach (object subKey in subKeys)
          Check.Key(subKey);
      }
      // The lock is taken before `AllowNew` is checked, and a lock failure throws.
      DoAcquireLock(true);
      // The `AllowNew` check is skipped while suspended, or when the caller passes `checkAllowNew`
      // as false.
      if (checkAllowNew && !IsSuspended && !((IBindingList) this).AllowNew)
        throw ExceptionBuilder.InvalidListAction("AddNew", this);
      TData data = PersistenceInfo<TData>.CreateData(Root.AggregateRoot, EntityContext.AsWritable);
      rowList.SetInitialValues(data);
      var args = new AddingNewEntityEventArgsImplementation<TEntity, TData>(this, data, concreteType, subKeys, Root.AggregateRoot);
      OnAddingNew(args);
      TEntity entity = args.NewEntity ?? args.CreateEntity();
      // A handler may return an entity whose row is already a member, so the row is added only if
      // it is missing, under the table cache write lock.
      if (!rowList.Contains(entity.RowManager))
      {
        using (TableCache<TData>.Lock(SlimLockState.Write))
          rowList.Add(entity.RowManager);
      }
      return entity;
    }

    protected sealed override object AddNewCore() => InternalAddNew(null, null);

    public void AcquireLock()
    {
      if (!IsSuspended)
        InternalAcquireLock(true);
    }

    /// <summary>
    /// Returns true while suspended, because the replayed changes need no aggregate lock.
    /// </summary>
    public bool InternalAcquireLock(bool throwOnError) => IsSuspended || DoAcquireLock(throwOnError);

    private bool DoAcquireLock(bool throwOnError) =>
      !synchronized ||
      Root.AggregateRoot == null ||
      ((IDataContextAware) Root.AggregateRoot).InternalAcquireLock(throwOnError);

    /// <summary>
    /// The entities are copied before clearing and deleted afterwards, and only outside suspension:
    /// suspended clears come from `ListReset` and mirror rows that already left.
    /// </summary>
    protected sealed override void ClearItems()
    {
      DoAcquireLock(true);
      if (!IsSuspended && !((IBindingList) this).AllowRemove)
        throw ExceptionBuilder.InvalidListAction("Clear", this);
      List<TEntity> removedEntities = null;
      if (!IsSuspended && Root.DeleteOnRemove)
        removedEntities = ToList();
      base.ClearItems();
      removedEntities?.ForEach(entity => ((IBusinessEntity) entity).Delete());
    }

    /// <summary>
    /// During construction the item goes straight in. Afterwards a detached entity (no context, no
    /// row manager) is initialised in `EntityContext` against the root's copy in that context,
    /// given initial values, and keyed. Then it is moved into `EntityContext`.
    /// </summary>
    protected sealed override void InsertItem(int index, TEntity item)
    {
      if (constructed)
      {
        DoAcquireLock(true);
        if (!IsSuspended && ((IList) this).IsFixedSize)
          throw ExceptionBuilder.InvalidListAction("Insert", this);
        Check.Item(item);
        if (((IDataContextAware) item).Context == null && item.RowManager == null)
        {
          IAggregateRoot aggregateRoot = Root.AggregateRoot;
          if (aggregateRoot != null)
            aggregateRoot = (IAggregateRoot) ((IBusinessEntity) aggregateRoot).FastInContext(EntityContext);
          item.Initialize(null, EntityContext, aggregateRoot);
          rowList.SetInitialValues(item.DataHolder);
          item.RowManager.RecalculateKey();
        }
        item = (TEntity) ((IBusinessEntity) item).FastInContext(EntityContext);
        // Checked after moving into the list's context, so an entity already present is silently
        // ignored rather than inserted twice.
        if (Contains(item))
          return;
        // An aggregated entity may only join a list whose aggregate root is the same instance;
        // otherwise the insert throws.
        var aggregated = item as IAggregated;
        if (aggregated != null)
        {
          IAggregateRoot listRoot = Root.AggregateRoot;
          if (listRoot != null && !ReferenceEquals(listRoot, aggregated.AggregateRoot))
            throw ExceptionBuilder.InvalidListItemInsert(listRoot, this, (IBusinessEntity) item);
        }
        // Only the new item's position is recorded; the items it shifts are corrected later by
        // `IndexOf`.
        indexByEntity?.Add(item, index);
      }
      base.InsertItem(index, item);
    }

    protected sealed override void OnAddingNew(AddingNewEventArgs args)
    {
      Root.OnAddingNew(args);
      base.OnAddingNew(args);
    }

    /// <summary>
    /// While suspended, events merge: the first one is kept, and any second one turns the pending
    /// event into `Reset` at -1. For example, an Add followed by a Remove is replayed as a single
    /// `Reset`.
    /// </summary>
    protected sealed override void OnListChanged(ListChangedEventArgs e)
    {
      if (e == null)
        return;
      if (IsSuspended)
      {
        if (pendingEventArgs == null)
          pendingEventArgs = e;
        else if (pendingEventArgs.ListChangedType != ListChangedType.Reset)
          pendingEventArgs = new ListChangedEventArgs(ListChangedType.Reset, -1);
        return;
      }
      // Registered references hear about the change before the list's own subscribers do.
      foreach (var referenceUsage in ReferenceUsagesSnapshot)
        referenceUsage.Target?.ReferenceSourceChanged(e);
      if (e.ListChangedType == ListChangedType.Reset)
        indexByEntity = null;
      base.OnListChanged(e);
      Root.ListChanged();
      // With an aggregate root, `DataChanged` arrives through the constructor's subscription
      // instead, so it is fired here only when there is none.
      if (Root.AggregateRoot == null)
        FireDataChanged();
    }

    public sealed override void Refresh()
    {
      Root.Refresh(rowList);
    }

    /// <summary>
    /// The item is removed first and then deleted when the root deletes on remove. If `Delete`
    /// throws, the item is put back at the same index unless it is already present, and the
    /// exception is rethrown. The map entry is dropped only on success.
    /// </summary>
    protected sealed override void RemoveItem(int index)
    {
      DoAcquireLock(true);
      if (!IsSuspended && !((IBindingList) this).AllowRemove)
        throw ExceptionBuilder.InvalidListAction("Remove", this);
      TEntity entity = this[index];
      base.RemoveItem(index);
      try
      {
        if (!IsSuspended && entity != null && Root.DeleteOnRemove)
          ((IBusinessEntity) entity).Delete();
      }
      catch (Exception)
      {
        if (!Contains(entity))
          base.InsertItem(index, entity);
        throw;
      }
      indexByEntity?.Remove(entity);
    }

    /// <summary>
    /// Base resumption can leave the list still suspended when suspensions are nested, so the
    /// pending event is replayed only at the outermost resume. The exchange clears it first, so the
    /// replay isn't queued again.
    /// </summary>
    protected override void ResumeCore(bool shouldRepeatSort)
    {
      base.ResumeCore(shouldRepeatSort);
      if (IsSuspended)
        return;
      ListChangedEventArgs args = Interlocked.Exchange(ref pendingEventArgs, null);
      if (args == null)
        return;
      if (args.ListChangedType == ListChangedType.Reset)
        indexByEntity = null;
      OnListChanged(args);
    }

    /// <summary>
    /// Assigning the same instance does nothing. Otherwise the old item is deleted after
    /// replacement; if that throws, the old item is restored unless it is still in the list.
    /// </summary>
    protected sealed override void SetItem(int index, TEntity item)
    {
      TEntity oldItem = this[index];
      if (ReferenceEquals(item, oldItem))
        return;
      DoAcquireLock(true);
      base.SetItem(index, item);
      try
      {
        if (!IsSuspended && oldItem != null && Root.DeleteOnRemove)
          ((IBusinessEntity) oldItem).Delete();
      }
      catch (Exception)
      {
        if (!Contains(oldItem))
          base.SetItem(index, oldItem);
        throw;
      }
      if (indexByEntity != null)
      {
        indexByEntity.Remove(oldItem);
        indexByEntity[item] = index;
      }
    }

    /// <summary>
    /// Snapshot taken under the table cache read lock.
    /// </summary>
    public sealed override TEntity[] ToArray()
    {
      using (TableCache<TData>.Lock(SlimLockState.Read))
        return Enumerable.ToArray(this);
    }

    public sealed override List<TEntity> ToList()
    {
      using (TableCache<TData>.Lock(SlimLockState.Read))
        return new List<TEntity>(this);
    }

    public sealed override string ToString() => Root?.ToString() ?? "List<" + TypeDisplay + ">";

    /// <summary>
    /// Runs in three passes: entities whose key matches no DTO are deleted, DTOs with a null key
    /// are added, and every other DTO is reconciled with the first entity whose key property equals
    /// its key. Callers may replace any of the default actions.
    /// </summary>
    public sealed override void Reconcile<TDto>(
      IEnumerable<TDto> dtoList,
      IMemberInfo entityKeyInfo,
      Action<TDto, IAggregateRoot> addEntityAction = null,
      Action<TEntity> deleteEntityAction = null,
      Action<TEntity, TDto> reconcileEntityAction = null)
    {
      Action<TDto, IAggregateRoot> addEntity = addEntityAction ?? new Action<TDto, IAggregateRoot>(AddEntityDefault<TDto>);
      Action<TEntity> deleteEntity = deleteEntityAction ?? new Action<TEntity>(DeleteEntityDefault);
      Action<TEntity, TDto> reconcileEntity = reconcileEntityAction ?? new Action<TEntity, TDto>(ReconcileEntityDefault<TDto>);
      foreach (TEntity obsoleteEntity in this.Where(entity => ShouldDeleteEntity(entity, dtoList, entityKeyInfo)))
        deleteEntity(obsoleteEntity);
      foreach (TDto newDto in dtoList.Where(dto => GetLastKeyPartValue(dto) == null))
        addEntity(newDto, Root.AggregateRoot);
      foreach (TDto existingDto in dtoList.Where(dto => GetLastKeyPartValue(dto) != null))
        reconcileEntity(this.First(entity => FindEntity(entity, entityKeyInfo, existingDto)), existingDto);
    }

    /// <summary>
    /// A row that can't be materialised, or that is not a member of this list, is skipped.
    /// </summary>
    private void AddRow(RowManager<TData> rowManager)
    {
      TEntity entity = RowToObject(rowManager, false);
      if (entity == null)
        return;
      if (rowList.IsMember(entity.DataHolder))
        Add(entity);
    }

    /// <summary>
    /// Brings the items in line with the current rows with the fewest changes, and marks the result
    /// as a single `Reset`. For example, items {A,B} and rows giving {B,C}: A is removed and C is
    /// added. `AllowRemove` is forced on, and callers restore it afterwards.
    /// </summary>
    private void ListReset()
    {
      pendingEventArgs = new ListChangedEventArgs(ListChangedType.Reset, -1);
      if (rowList.Count == 0)
      {
        if (Count == 0)
          return;
        AllowRemove = true;
        Clear();
        return;
      }
      HashSet<TEntity> newList = new HashSet<TEntity>(
        from rowManager in rowList
        select RowToObject(rowManager, false) into entity
        where entity != null
        select entity);
      var oldList = this.Except(newList).ToList();
      if (oldList.Count > 0)
      {
        AllowRemove = true;
        oldList.ForEach(entity => Remove(entity));
      }
      newList.ExceptWith(this);
      foreach (var entity in newList)
        Add(entity);
    }

    /// <summary>
    /// Pairs old and new rows by position, then removes leftover old rows or adds leftover new
    /// rows. The result tells whether membership changed and a re-sort is needed. For example, 2
    /// old rows and 3 new rows give 2 replacements and 1 add, so the result is true.
    /// </summary>
    private bool ReplaceRows(
      IEnumerable<RowManager<TData>> oldRows,
      IEnumerable<RowManager<TData>> newRows)
    {
      if (oldRows == null && newRows == null)
        return false;
      if (oldRows == null)
        oldRows = Enumerable.Empty<RowManager<TData>>();
      if (newRows == null)
        newRows = Enumerable.Empty<RowManager<TData>>();
      bool relaxSorting = false;
      using (var oldEnumerator = oldRows.GetEnumerator())
      using (var newEnumerator = newRows.GetEnumerator())
      {
        bool hasOldRow = oldEnumerator.MoveNext();
        bool hasNewRow = newEnumerator.MoveNext();
        while (hasOldRow & hasNewRow)
        {
          relaxSorting |= this.ReplaceRow(oldEnumerator.Current, newEnumerator.Current);
          hasOldRow = oldEnumerator.MoveNext();
          hasNewRow = newEnumerator.MoveNext();
        }
        while (hasOldRow)
        {
          RemoveRow(oldEnumerator.Current);
          relaxSorting = true;
          hasOldRow = oldEnumerator.MoveNext();
        }
        while (hasNewRow)
        {
          this.AddRow(newEnumerator.Current);
          relaxSorting = true;
          hasNewRow = newEnumerator.MoveNext();
        }
        return relaxSorting;
      }
    }

    /// <summary>
    /// The old row is resolved with a list scan as fallback, so its entity is still found when it
    /// can no longer be materialised in context.
    /// </summary>
    private bool ReplaceRow(RowManager<TData> oldRow, RowManager<TData> newRow)
    {
      TEntity oldEntity = RowToObject(oldRow, true);
      int index = IndexOf(oldEntity);
      if (index < 0)
      {
        this.AddRow(newRow);
        return true;
      }
      TEntity newEntity = RowToObject(newRow, false);
      // A new row that can't be materialised, or that is not a member, just removes the old
      // entity.
      if (newEntity == null || !rowList.IsMember(newEntity.DataHolder))
      {
        RemoveRow(oldRow);
        return true;
      }
      if (!ReferenceEquals(newEntity, Items[index]))
      {
        SetItem(index, newEntity);
        return true;
      }
      return false;
    }

    private void RemoveRow(RowManager<TData> rowManager)
    {
      TEntity entity = this.RowToObject(rowManager, true);
      if (entity == null)
        return;
      AllowRemove = true;
      Remove(entity);
    }

    /// <summary>
    /// Usage errors from materialising the row are rethrown; other failures give null, or, when
    /// `scanList` is set, the item already holding that row manager.
    /// </summary>
    private TEntity RowToObject(RowManager<TData> rowManager, bool scanList)
    {
      if (rowManager == null)
        return default(TEntity);
      var ex = rowManager.SafeInContext(EntityContext, Root.AggregateRoot, out TEntity entity, Root);
      if (ex == null)
        return entity;
      if (ex is PersistenceFrameworkUsageException)
        throw ex;
      if (!scanList)
        return default(TEntity);
      return this.FirstOrDefault(item => ((IBusinessEntity<TData>) item).RowManager == rowManager);
    }

    private static string TypeDisplay => TypeDisplayHelper.GetShortTypeName(typeof(TEntity));

    /// <summary>
    /// Reads the items directly and skips null entries when they are held in a
    /// `List&lt;TEntity&gt;`.
    /// </summary>
    private bool UnlockedAny(Func<TEntity, bool> predicate)
    {
      if (Items is List<TEntity> list)
        return list.Exists(entity => entity != null && predicate(entity));
      else
        return Enumerable.Any(this, predicate);
    }

    private void AddEntityDefault<TDto>(TDto item, IAggregateRoot listRoot) where TDto : class
    {
      CopyHelper.CopyPropertiesFrom((IBusinessEntity) AddNew(), item, CopyPropertiesOptions.None, null);
    }

    private void DeleteEntityDefault(TEntity item)
    {
      ((IBusinessEntity) item).Delete();
    }

    private static void ReconcileEntityDefault<TDto>(TEntity item, TDto dto) where TDto : class
    {
      CopyHelper.CopyPropertiesFrom((IBusinessEntity) item, dto, CopyPropertiesOptions.None, null);
    }

    private static bool ShouldDeleteEntity<TDto>(TEntity entity, IEnumerable<TDto> dtoList, IMemberInfo entityKeyInfo) where TDto : class
    {
      return !dtoList.Any(dto => object.Equals(
        GetLastKeyPartValue(dto),
        ReflectionExtensions.GetPropertyValue<object>(entity, entityKeyInfo.MemberName)));
    }

    private static bool FindEntity<TDto>(TEntity entity, IMemberInfo entityKeyInfo, TDto item) where TDto : class
    {
      return ReflectionExtensions.GetPropertyValue<object>(entity, entityKeyInfo.MemberName).Equals(GetLastKeyPartValue(item));
    }

    /// <summary>
    /// Takes the property named by the DTO type's `KeyAttribute`; a DTO type without that attribute
    /// throws `InvalidOperationException`.
    /// </summary>
    private static object GetLastKeyPartValue<TDto>(TDto dto)
    {
      KeyAttribute keyAttribute = ReflectionExtensions.GetCustomAttributes<KeyAttribute>(typeof(TDto), false).FirstOrDefault();
      if (keyAttribute == null)
        throw new InvalidOperationException(
          InternalErrors.NoKeyAttributeProvided.FormatWith(ReflectionExtensions.GetAssemblyQualifiedNameLight(typeof(TDto))));
      return ReflectionExtensions.GetPropertyValue<object>(dto, keyAttribute.Key);
    }

    #region IBusinessEntityList

    IBusinessEntity IBusinessEntityList.AddNew(Type entityType)
    {
      return InternalAddNew(entityType, null);
    }

    IBusinessEntity IBusinessEntityList.AddNew(Type entityType, params object[] subkeys)
    {
      return InternalAddNew(entityType, subkeys);
    }

    #endregion IBusinessEntityList

    public IRowListController<TData> Controller => rowList;

    /// <summary>
    /// Ignores null args, a disposed entity context and notifications from other row lists. Changes
    /// are replayed while suspended and unsynchronised, so no aggregate lock is taken.
    /// `AllowRemove` is restored, and the list is resumed with the re-sort flag.
    /// </summary>
    void IBusinessEntityList<TData>.RowListChanged(
      IRowListController<TData> sender,
      NotifyCollectionChangedEventArgs args)
    {
      if (args == null || EntityContext.IsDisposed)
        return;
      if (!ReferenceEquals(sender, this.rowList))
        return;
      bool allowRemoveState = AllowRemove;
      bool relaxSorting = false;
      try
      {
        Suspend();
        this.synchronized = false;
        switch (args.Action)
        {
          case NotifyCollectionChangedAction.Add:
            // Add or Remove with no item list falls through to `Move`, which changes nothing.
            if (args.NewItems == null)
              goto case NotifyCollectionChangedAction.Move;
            foreach (RowManager<TData> r in args.NewItems.Cast<RowManager<TData>>())
            {
              AddRow(r);
              relaxSorting = true;
            }
            break;
          case NotifyCollectionChangedAction.Remove:
            if (args.OldItems == null)
              goto case NotifyCollectionChangedAction.Move;
            foreach (RowManager<TData> r in args.OldItems.Cast<RowManager<TData>>())
              RemoveRow(r);
            break;
          case NotifyCollectionChangedAction.Replace:
            relaxSorting = this.ReplaceRows(
              args.OldItems?.Cast<RowManager<TData>>(),
              args.NewItems?.Cast<RowManager<TData>>());
            break;
          case NotifyCollectionChangedAction.Reset:
            ListReset();
            relaxSorting = true;
            break;
          case NotifyCollectionChangedAction.Move:
            break;
          default:
            throw BasicExceptionBuilder.SwitchClauseDefaultError(args.Action);
        }
      }
      finally
      {
        synchronized = true;
        AllowRemove = allowRemoveState;
        ResumeCore(relaxSorting);
      }
    }

    bool IBusinessEntityList<TData>.IsNew => Root.IsNew;

    public sealed override DataContextBase Context => listContext;

    /// <summary>
    /// Counts only rows locked in `EntityContext` whose state is not `Unchanged`.
    /// </summary>
    public bool HasChanges => rowList.Any(rowManager => rowManager.IsContextLocked(EntityContext) && (rowManager.RowState != DataRowState.Unchanged));

    string IDataContextAware.TraceString => $"List<{TypeDisplay}>[{Key}]({Count})";

    Type IDataContextAware.EntityType => typeof(TEntity);

    public sealed override EntityKey Key => rowList.Key;

    public sealed override event EventHandler<DataContextNotificationEventArgs> DataContextNotification;

    /// <summary>
    /// Raised only when the list context is a `DataContext`.
    /// </summary>
    private void FireContextNotification(DataContextAction action)
    {
      if (listContext is DataContext dc)
        DataContextNotification?.Invoke(this, new DataContextNotificationEventArgs(dc, action));
    }

    /// <summary>
    /// Handles only its own context, and runs just once after disposal. The row list is notified
    /// before the fields are cleared. Rollbacks resynchronise the items from the rows. This method
    /// returns false in every case.
    /// </summary>
    bool IDataContextAware.OnDataContextNotification(DataContextAction action, DataContext context)
    {
      if (contextDisposed || !ReferenceEquals(context, listContext))
        return false;
      this.contextDisposed = action == DataContextAction.Disposed;
      this.rowList.OnDataContextNotification(this, action);
      switch (action)
      {
        case DataContextAction.Disposed:
          this.rowList = null;
          this.listContext = null;
          this.EntityContext = null;
          break;

        case DataContextAction.Rollback:
        case DataContextAction.SavePointRollback:
          if (contextDisposed)
            break;
          bool allowRemoveState = AllowRemove;
          try
          {
            Suspend();
            this.synchronized = false;
            ListReset();
          }
          finally
          {
            this.synchronized = true;
            AllowRemove = allowRemoveState;
            Resume();
          }
          break;
      }

      FireContextNotification(action);
      return false;
    }

    public void ReadOnlyChanged()
    {
      if (contextDisposed)
        return;
      foreach (IDataContextAware entity in this)
        entity.ReadOnlyChanged();
    }

    /// <summary>
    /// Recomputed on every read, and the stored flag is updated to match, so a binding sees
    /// read-only changes made after construction; the same holds for the two properties below.
    /// </summary>
    bool IBindingList.AllowEdit
    {
      get
      {
        bool value = this.AllowEditCore();
        if (value != AllowEdit)
          AllowEdit = value;
        return value;
      }
    }

    bool IBindingList.AllowNew
    {
      get
      {
        bool value = AllowNewCore();
        if (value != AllowNew)
          AllowNew = value;
        return value;
      }
    }

    bool IBindingList.AllowRemove
    {
      get
      {
        bool value = !IsReadOnly;
        if (value != AllowRemove)
          AllowRemove = value;
        return value;
      }
    }

    /// <summary>
    /// A read-only list is also fixed size, which `InsertItem` enforces outside suspension.
    /// </summary>
    bool IList.IsFixedSize => IsReadOnly;
    bool IList.IsReadOnly => IsReadOnly;
    bool IBindingList.IsSorted => base.IsSorted;
    PropertyDescriptor IBindingList.SortProperty => base.SortProperty;
    ListSortDirection IBindingList.SortDirection => base.SortDirection;
  }
}
