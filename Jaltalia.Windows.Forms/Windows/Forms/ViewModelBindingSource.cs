/*
 * Binds business entities to a view model's data context. The data source is a single entity, a
 * list, an entity Type standing for an empty typed binding, or a parent BindingSource when
 * cascaded. Load, create, search, edit and delete first pass the specification checks, then move
 * entities into the view model's context before assigning them. A counter around each programmatic
 * DataSource assignment makes IsLoadingEntity true while change events run. Unbind parks the bound
 * data and Bind restores it in the current context, while HandleCurrentChanged keeps entity event
 * subscriptions on the current item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraReports.Parameters;
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Message;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Windows.Forms.EntitySupport;
using Jaltalia.Windows.Forms.Internal;

namespace Jaltalia.Windows.Forms
{
   /// <summary>
   /// Die BindingSource eines <see cref="ViewModelBase"/>: hält Business Entities (einzeln, als Liste oder kaskadiert über
   /// eine übergeordnete BindingSource) und lädt, erzeugt, sucht, bearbeitet und löscht sie im DataContext des ViewModels.
   /// </summary>
   [ToolboxItem(true)]
   public class ViewModelBindingSource : JaltaliaBindingSourceBase
   {
      /// <summary>
      /// Changed only through the ViewModel setter, so registration with the view model stays in
      /// step with this field.
      /// </summary>
      private ViewModelBase viewModel;
      private Type businessEntityType;
      /// <summary>
      /// The item whose events are wired, kept apart from Current so unwiring still reaches the old
      /// item after Current has moved on.
      /// </summary>
      private object boundEntity;
      private object unboundDataSource;
      /// <summary>
      /// Guards the Unbind/Bind pair: a second Unbind cannot overwrite the parked data, and Bind
      /// without Unbind does nothing.
      /// </summary>
      private bool isUnbound;
      /// <summary>
      /// A counter rather than a flag, so nested loads keep IsLoadingEntity true until the
      /// outermost one finishes.
      /// </summary>
      private int loadingCount;

      public ViewModelBindingSource() : this(null)
      {
      }

      public ViewModelBindingSource(IContainer container) : base(container)
      {
      }

      /// <summary>Das ViewModel, in dessen DataContext gearbeitet wird.</summary>
      [DefaultValue(null)]
      public ViewModelBase ViewModel
      {
         get => viewModel;
         set
         {
            // Assigning the same view model again skips re-registration.
            if (ReferenceEquals(viewModel, value))
               return;
            // The old view model is released before the switch, so it no longer holds this source.
            viewModel?.UnregisterBindingSource(this);
            viewModel = value;
            viewModel?.RegisterBindingSource(this);
         }
      }

      internal ViewModelBase ViewModelChecked => viewModel ?? throw new InvalidOperationException(FormErrors.MissingPropertyValue.FormatWith(nameof(ViewModel)));

      /// <summary>Typ der gebundenen Business Entity.</summary>
      [DefaultValue(null)]
      [TypeConverter(typeof(BusinessEntityTypeConverter))]
      public Type BusinessEntityType
      {
         get
         {
            if (businessEntityType != null)
               return businessEntityType;
            // Without an explicit type it is derived from DataSource: a Type is taken as is,
            // otherwise the item type of the list or member. Setting the property back to null
            // restores this derivation.
            Type itemType = DataSource as Type ?? (DataSource == null ? null : ListBindingHelper.GetListItemType(DataSource, DataMember));
            // Only types implementing IBusinessEntity count: a list of entity type T gives T,
            // while a list of strings gives null.
            return itemType != null && typeof(IBusinessEntity).IsAssignableFrom(itemType) ? itemType : null;
         }
         set => businessEntityType = value;
      }

      /// <summary>Ob beim Speichern durch diese BindingSource die Sperren freigegeben werden.</summary>
      [DefaultValue(false)]
      public bool AutoReleaseLocks { get; set; }

      /// <summary>Die Haupt-BindingSource des ViewModels.</summary>
      [Browsable(false)]
      public bool IsMain => viewModel != null && ReferenceEquals(viewModel.mainBindingSource, this);

      /// <summary>Hängt an einer übergeordneten BindingSource.</summary>
      [Browsable(false)]
      public bool IsCascaded => DataSource is BindingSource;

      [Browsable(false)]
      public bool IsLoadingEntity => loadingCount > 0;

      /// <summary>Der DataContext der aktuellen Entität, sonst der des ViewModels.</summary>
      [Browsable(false)]
      public DataContextBase DataContext
      {
         get
         {
            // The current entity's own context wins while it is not disposed. Otherwise the view
            // model's context is used if it exists and is not disposed; else null.
            if (Current is IDataContextAware aware && !aware.IsContextDisposed)
               return aware.Context;
            return viewModel != null && !viewModel.WasDisposed && viewModel.HasDataContext ? viewModel.DataContextBase : null;
         }
      }

      /// <summary>Ob bei kaskadierter Bindung der Wert von DataMember im übergeordneten Objekt geändert werden darf.</summary>
      [Browsable(false)]
      public bool CanChangeDataMemberValue
      {
         get
         {
            object parent = (DataSource as BindingSource)?.Current;
            // False when the parent has no current item, no DataMember is set, or the parent
            // reports itself read-only.
            if (parent == null || string.IsNullOrEmpty(DataMember) || parent is IGuiEditable { IsReadOnly: true })
               return false;
            // Case-sensitive lookup; a missing or read-only property also yields false.
            PropertyDescriptor property = TypeDescriptor.GetProperties(parent).Find(DataMember, false);
            return property != null && !property.IsReadOnly;
         }
      }

      public bool TryGetDisplayName(out string displayName)
      {
         displayName = (Current as IBusinessEntity)?.DisplayName;
         return !string.IsNullOrEmpty(displayName);
      }

      /// <summary>Lädt eine Entität nach Rückfrage zum Speichern offener Änderungen.</summary>
      public void SetBusinessEntity(IBusinessEntity entity, bool checkExistingForm)
      {
         ThrowIfDisposed();
         if (IsCascaded)
         {
            // Cascaded sources write the entity into the parent's member instead of loading it,
            // skipping the load check and FormManager.
            SetDataMemberValue(entity);
            return;
         }
         ViewModelBindingSourceSpecification.CheckBusinessEntityLoad(this);
         // Only the main source lets FormManager adjust the entity to the view model context, and
         // the entity it returns is the one loaded.
         if (checkExistingForm && IsMain)
            entity = FormManager.AdjustViewModelContext(ViewModelChecked, entity);
         LoadBusinessEntity(entity, false);
      }

      /// <summary>Lädt eine Entität in den DataContext des ViewModels und bindet sie.</summary>
      public void LoadBusinessEntity(IBusinessEntity entity, bool takeDataContextOwnership)
      {
         ThrowIfDisposed();
         ViewModelBindingSourceSpecification.CheckBusinessEntityAssignable(this);
         loadingCount++;
         try
         {
            // Null clears the binding by binding the entity type, read before DataSource changes,
            // so a type derived from the loaded source still applies.
            if (entity == null)
            {
               DataSource = BusinessEntityType;
               return;
            }
            if (!(entity is IDataContextAware))
               throw new InvalidOperationException(FormErrors.IDataContextAwareNotImplemented);
            // The load event runs before the entity is moved into the view model's context.
            ViewModelEvents.EnsureLoadEntity(this, entity);
            entity = InViewModelContext(entity);
            DataSource = entity;
         }
         finally
         {
            // The finally block also undoes the count when an exception is thrown above.
            loadingCount--;
         }
      }

      /// <summary>Erzeugt eine neue Entität von <see cref="BusinessEntityType"/>.</summary>
      public IBusinessEntity CreateBusinessEntity()
      {
         ThrowIfDisposed();
         ViewModelBindingSourceSpecification.CheckBusinessEntityNew(this);
         ViewModelBindingSourceSpecification.EnsureBusinessEntityType(this);
         if (IsCascaded)
         {
            ViewModelBindingSourceSpecification.CheckCascadedBinding(this);
            // AddNew adds through the parent's member list; the result is null if the new item is
            // not an IBusinessEntity.
            return AddNew() as IBusinessEntity;
         }
         // Throws through ViewModelChecked when no view model is set.
         IBusinessEntity entity = ViewModelChecked.DataContext.New(BusinessEntityType);
         loadingCount++;
         try
         {
            DataSource = entity;
         }
         finally
         {
            loadingCount--;
         }
         return entity;
      }

      /// <summary>Fragt den Benutzer, ob die aktuelle Entität gelöscht werden soll.</summary>
      public bool ConfirmDeleteEntityByUser()
      {
         object current = Current;
         // With nothing current, the user is not asked and the answer is no.
         if (current == null)
            return false;
         string text = FormMessages.DeleteEntity.FormatWith((current as IBusinessEntity)?.DisplayName ?? current.ToString());
         // Only an explicit Delete answer counts; DoNotDelete is the default choice.
         return MessageManager.Show(text, FormMessages.Delete, JaltaliaMessageIcon.Question, DeleteObjectDecision.DoNotDelete) == DeleteObjectDecision.Delete;
      }

      /// <summary>Löscht die aktuelle Entität; als Haupt-BindingSource wird die Löschung gespeichert.</summary>
      public void DeleteBusinessEntity(bool confirm)
      {
         ThrowIfDisposed();
         ViewModelBindingSourceSpecification.CheckBusinessEntityDelete(this);
         if (!(Current is IBusinessEntity entity) || (confirm && !ConfirmDeleteEntityByUser()))
            return;
         entity.Delete();
         // Other sources only mark the entity deleted; saving is left to whoever commits the
         // context.
         if (!IsMain)
            return;
         // The main source saves at once, releasing locks if AutoReleaseLocks is set, then drops
         // the deleted entity by binding the type.
         ViewModelChecked.DataContext.Commit(AutoReleaseLocks);
         DataSource = BusinessEntityType;
      }

      /// <summary>Öffnet die aktuelle Entität in ihrem Bearbeitungsformular.</summary>
      public IJaltaliaEditForm Edit(bool isAlwaysReadOnly, ParameterCollection parameters)
      {
         ThrowIfDisposed();
         if (!(Current is IGuiEditable entity))
            throw new InvalidOperationException(FormErrors.NoEntityLoaded);
         IDictionary<string, object> editParameters = parameters.ToDictionary();
         // Opens read-only when asked to, when no view model is set, or when the view model is
         // always read-only. Otherwise the view model is passed on to the edit form.
         if (isAlwaysReadOnly || viewModel == null || viewModel.IsAlwaysReadOnly)
            return FormManager.Edit(entity, string.Empty, false, true, editParameters);
         return FormManager.Edit(entity, string.Empty, false, viewModel, false, editParameters);
      }

      /// <summary>Öffnet das Suchformular für <see cref="BusinessEntityType"/> und liefert die gewählte Entität.</summary>
      public IBusinessEntity Search(string partialKey)
      {
         ThrowIfDisposed();
         ViewModelBindingSourceSpecification.CheckBusinessEntitySearch(this);
         ViewModelBindingSourceSpecification.EnsureBusinessEntityType(this);
         var parameters = new Dictionary<string, object>();
         // An empty string is still passed as PartialKey; only null omits it.
         if (partialKey != null)
            parameters.Add("PartialKey", partialKey);
         object result = FormManager.Search(BusinessEntityType, string.Empty, parameters);
         // The result may be one entity or a collection, in which case the first business entity
         // is taken.
         IBusinessEntity entity = result as IBusinessEntity ?? (result as IEnumerable)?.OfType<IBusinessEntity>().FirstOrDefault();
         return entity == null ? null : InViewModelContext(entity);
      }

      /// <summary>Löst die gebundenen Entitäten vom DataContext (z. B. vor einem Rollback).</summary>
      public void Unbind(bool forgetAddedEntities)
      {
         // Does nothing when already unbound, which keeps the first parked data, when cascaded, or
         // when DataSource is neither an entity nor a list.
         if (IsDisposed || isUnbound || IsCascaded || !(DataSource is IBusinessEntity || DataSource is IList))
            return;
         unboundDataSource = DataSource;
         if (forgetAddedEntities)
         {
            // An added single entity is dropped, so Bind later binds only the type.
            if (unboundDataSource is IBusinessEntity { RowState: DataRowState.Added })
               unboundDataSource = null;
            else if (unboundDataSource is IList list && !(list is IBusinessEntityList))
               unboundDataSource = list.Cast<object>().Where(item => !(item is IBusinessEntity { RowState: DataRowState.Added })).ToList();
         }
         isUnbound = true;
         loadingCount++;
         try
         {
            DataSource = BusinessEntityType;
         }
         finally
         {
            loadingCount--;
         }
      }

      /// <summary>Bindet die mit <see cref="Unbind"/> gelösten Entitäten im aktuellen DataContext neu.</summary>
      public void Bind()
      {
         if (IsDisposed || !isUnbound)
            return;
         // The flag and parked data are cleared before rebinding, so a failure below cannot lead
         // to a second rebind.
         isUnbound = false;
         object source = unboundDataSource;
         unboundDataSource = null;
         loadingCount++;
         try
         {
            if (source is IBusinessEntity entity)
               DataSource = viewModel == null ? entity : InViewModelContext(entity);
            else if (source is IList list && !(list is IBusinessEntityList) && viewModel != null)
            {
               // DataSource still holds the Type set by Unbind here, so BusinessEntityType gives
               // that type as the item type of the new list.
               IList rebound = (IList)Activator.CreateInstance(typeof(BindingList<>).MakeGenericType(BusinessEntityType ?? typeof(object)));
               foreach (object item in list)
                  rebound.Add(item is IBusinessEntity listEntity ? InViewModelContext(listEntity) : item);
               DataSource = rebound;
            }
            else
               DataSource = source ?? BusinessEntityType;
         }
         finally
         {
            loadingCount--;
         }
      }

      private IBusinessEntity InViewModelContext(IBusinessEntity entity)
      {
         if (viewModel == null)
            return entity;
         DataContextBase context = viewModel.DataContextBase;
         // An entity already in the view model's context is returned unchanged; otherwise that
         // context's Get supplies its instance.
         return ReferenceEquals(entity.Context, context) ? entity : context.Get(entity);
      }

      private void SetDataMemberValue(IBusinessEntity entity)
      {
         ViewModelBindingSourceSpecification.CheckCascadedBinding(this);
         object parent = ((BindingSource)DataSource).Current ?? throw new InvalidOperationException(FormErrors.NoEntityLoaded);
         PropertyDescriptor property = TypeDescriptor.GetProperties(parent).Find(DataMember, false);
         // Set directly when the member is writable and the entity is null or of the member's
         // type.
         if (property != null && !property.IsReadOnly && (entity == null || property.PropertyType.IsInstanceOfType(entity)))
            property.SetValue(parent, entity);
         else if (entity != null && List is IList list && !list.Contains(entity))
            Position = list.Add(entity);
      }

      protected override void HandleCurrentChanged()
      {
         // Unwiring has to use the previous item before boundEntity is replaced, then the new item
         // is wired before base handlers run.
         WireEntity(false);
         boundEntity = Current;
         WireEntity(true);
         base.HandleCurrentChanged();
      }

      private void WireEntity(bool wire)
      {
         // An entity may implement any subset of the three interfaces; each is wired or unwired on
         // its own.
         if (boundEntity is INotifyMemberChanged changed)
         {
            if (wire) changed.MemberChanged += Entity_MemberChanged;
            else changed.MemberChanged -= Entity_MemberChanged;
         }
         if (boundEntity is INotifyMemberChanging changing)
         {
            if (wire) changing.MemberChanging += Entity_MemberChanging;
            else changing.MemberChanging -= Entity_MemberChanging;
         }
         if (boundEntity is IDataContextAware aware)
         {
            if (wire) aware.DataContextNotification += Entity_DataContextNotification;
            else aware.DataContextNotification -= Entity_DataContextNotification;
         }
      }

      private void Entity_MemberChanged(object sender, MemberChangedEventArgs e)
      {
         // Entity events may come from another thread; when marshaling is required, the handler
         // runs on the thread that created this source.
         if (MustMarshalEvents)
            ExecuteInCreationThread(() => OnCurrentEntityMemberChanged(sender, e));
         else
            OnCurrentEntityMemberChanged(sender, e);
      }

      /// <summary>
      /// Changing notifications run on the raising thread without marshaling.
      /// </summary>
      private void Entity_MemberChanging(object sender, MemberChangingEventArgs e) => OnCurrentEntityMemberChanging(sender, e);

      private void Entity_DataContextNotification(object sender, DataContextNotificationEventArgs e)
      {
         if (MustMarshalEvents)
            ExecuteInCreationThread(() => OnDataContextNotification(sender, e));
         else
            OnDataContextNotification(sender, e);
      }

      public override ISite Site
      {
         get => base.Site;
         set
         {
            base.Site = value;
            // At design time without a view model, the designer's root component becomes the view
            // model, and any other root throws.
            if (viewModel == null && value?.GetService(typeof(IDesignerHost)) is IDesignerHost host)
            {
               ViewModel = host.RootComponent as ViewModelBase;
               if (ViewModel == null)
                  throw new NotSupportedException(FormErrors.BindingSourceOnlySupportsViewModel);
            }
         }
      }

      protected override void OnDataSourceChanged(EventArgs e)
      {
         base.OnDataSourceChanged(e);
         // The designer configuration is checked only at runtime and not after disposal.
         if (!IsDisposed && EnvironmentHelper.IsRuntimeMode)
            CheckDesignerConfiguration();
      }

      protected override void Dispose(bool disposing)
      {
         // Unwiring and unregistering happen once; base.Dispose is called in every case.
         if (disposing && !IsDisposed)
         {
            WireEntity(false);
            boundEntity = null;
            viewModel?.UnregisterBindingSource(this);
         }
         base.Dispose(disposing);
      }
   }
}
