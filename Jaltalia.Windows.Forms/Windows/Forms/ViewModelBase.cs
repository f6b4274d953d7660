namespace Jaltalia.Windows.Forms {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using Jaltalia.Collections.Generic;
	using Jaltalia.ComponentModel;
	using Jaltalia.Diagnostics;
	using Jaltalia.Internal;
	using Jaltalia.Message;
	using Jaltalia.PersistenceFramework;
	using Jaltalia.PersistenceFramework.Internal;
	using Jaltalia.Reflection;
	using Jaltalia.Windows.Forms.Commands;
	using Jaltalia.Windows.Forms.Internal;

	[ToolboxItem(false)]
	public class ViewModelBase : Component, ISupportInitialize, INotifyPropertyChanged, IViewModel
	{
		private readonly Jaltalia.Diagnostics.JaltaliaLog logger;
		private Dictionary<string, IList<PropertyChangedEventArgs>> dependencies ;
		private DataContextManager dataContextManager;
		private ContainerControl containerControl;
		private bool oldHasRootEntity;
		private Jaltalia.Internal.WeakReference<ViewModelBase> parentViewModel;
		private Jaltalia.Internal.WeakReference<Object> parentViewModelInitialEntity;
		private CancellationTokenSource cancellationTokenSource;
		private int backgroundTaskCount;

		private readonly System.ComponentModel.IContainer components = new System.ComponentModel.Container();

		protected internal readonly ViewModelBindingSource mainBindingSource;
		private readonly HashSet<ViewModelBindingSource> bindingSources = new HashSet<ViewModelBindingSource>();
		private readonly ReentrancyMonitor temporaryUnbindMonitor = new ReentrancyMonitor();

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewModelBase"/> class.
		/// </summary>
		public ViewModelBase()
			: this(null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ViewModelBase"/> class.
		/// </summary>
		/// <param name="container">An <see cref="IContainer"/> instance that should contain our new instance.</param>
		public ViewModelBase(IContainer container)
		{
			if (container != null) {
				container.Add(this);
			}
			// Logs under the derived type.
			logger = new Jaltalia.Diagnostics.JaltaliaLog(GetType());
			// Added to components so it is disposed together with this instance.
			mainBindingSource = new ViewModelBindingSource(components) {
				ViewModel = this,
				AutoReleaseLocks = true
			};
			EditParameters = new ParameterDictionary();
			EditParameters.Merged += OnEditParametersMerged;
			
			if (EnvironmentHelper.IsRuntimeMode) {
				mainBindingSource.CurrentChanged += mainBindingSource_CurrentChanged;
			}
		}

		private void mainBindingSource_CurrentChanged(object sender, EventArgs e) 
		{
			// Raises the notification only when the value flips, using the cached previous value.
			bool newHasRootEntity = HasRootEntity;
			if (newHasRootEntity != oldHasRootEntity) {
				oldHasRootEntity = newHasRootEntity;
				FirePropertyChanged(nameof(HasRootEntity));
			}
		}

		/// <exclude/>
		protected override void Dispose(bool disposing)
		{
			// Detaching from the parent comes first so parent events no longer reach this
			// instance. WasDisposed is set before the manager is cleared, so later getter reads
			// return null instead of creating a new manager.
			if (disposing && !WasDisposed) {
				DetachFromParentViewModel();
				OnDisposing();
				WasDisposed = true;
				DataContextManager = null;
				cancellationTokenSource?.Dispose();
				components?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <exclude/>
		protected virtual void OnDisposing()
		{
			Disposing?.Invoke(this, EventArgs.Empty);
		}

		/// <exclude/>
		public event EventHandler Disposing;

		/// <exclude/>
		public event EventHandler<EventArgs> EditParametersMerged;

		internal IEnumerable<ViewModelBindingSource> BindingSources => bindingSources;

		/// <summary>
		/// Gets the <see cref="DataContextBase"/> that is available to this instance. 
		/// </summary>
		protected internal DataContextBase DataContextBase => (IsAlwaysReadOnly) ? DataContext.ReadOnly : DataContextManager.DataContext; 

		/// <summary>
		/// Gets the <see cref="DataContext"/> that is available to this instance. 
		/// </summary>
		/// <exception cref="InvalidOperationException"> is thrown when <see cref="IsAlwaysReadOnly"/> is <c>true</c>.</exception>
		protected internal DataContext DataContext 
		{
			get {
				if (IsAlwaysReadOnly) {
					throw new InvalidOperationException(FormErrors.ViewModelReadOnly);
				}
				return DataContextManager.DataContext;
			}
		}

		internal DataContextManager DataContextManager
		{
			get {
				// Lazily creates a manager owned by this instance. After disposal the getter
				// returns null.
				if (dataContextManager == null && !WasDisposed) {	
					// We cannot prevent this instance from being finalized, but we might prevent the data context from being collected.
					DataContextManager = new DataContextManager(this, null);
				}
				return dataContextManager;
			}
			set {
				if (ReferenceEquals(dataContextManager, value)) {
					return;
				}
						
				// The old manager is disposed only if this instance owns it. A manager shared from
				// another view stays alive for its owner.
				if (dataContextManager != null) {
					dataContextManager.UnsubscribeDisposeEvents(this);
					if (ReferenceEquals(dataContextManager.Owner,this)) {
						dataContextManager.Dispose();
					}
					dataContextManager = null;
				}
						
				dataContextManager = value;
				if(dataContextManager != null) {
					dataContextManager.SubscribeDisposeEvents(this);
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="ParameterDictionary"/>that is used to pass parameters for the runtime creation of this instance. 
		/// </summary>
		protected internal ParameterDictionary EditParameters { get; }

		/// <summary>
		/// Gets a value whether this instance should automatically be closed when the root business entity of the connected parent view model changed. The default is <c>true</c>.
		/// </summary>
		protected virtual bool AutoCloseOnParentChanged => true;

		internal bool HasDataContext => dataContextManager?.HasDataContext ?? false;

		internal bool HasChanges => dataContextManager?.HasChanges ?? false;

		/// <summary>
		/// Gets a value indicating whether a valid root entity is set and available to this instance.
		/// </summary>
		public bool HasRootEntity {
			get {
				if (WasDisposed || RootEntity == null) {
					return false;
				}
				IBusinessEntity rootBusinessEntity = RootEntity as IBusinessEntity;
				// A root that is not an IBusinessEntity counts as present. A business entity
				// counts only while its context is not disposed.
				return rootBusinessEntity == null || !rootBusinessEntity.IsContextDisposed;
			}
		}

		/// <exclude/> 
		[DefaultValue(false)]
		[Category("Behavior")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Sagt aus, ob die enthaltenen Daten immer in den ReadOnly-DataContext geladen werden")]
		public bool IsAlwaysReadOnly { get; set; }

		/// <summary>
		/// True while no manager exists, because the getter would create one owned by this
		/// instance.
		/// </summary>
		internal bool OwnsDataContext => dataContextManager == null || ReferenceEquals(dataContextManager.Owner, this);

		internal object RootEntity => mainBindingSource.Current;

		[Browsable(false)]
		public TaskScheduler Scheduler => mainBindingSource.Scheduler;

		/// <summary>
		/// Indicates whether this instance was already disposed.
		/// </summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool WasDisposed { get; private set; }

		private void RegisterFormClosing(Control control)
		{
			if (control == null) {
				return;
			}
			Form parent = control.FindForm();
			if (parent != null) {
				parent.FormClosing += FormClosing;
			}
		}

		private void FormClosing(object sender, FormClosingEventArgs e)
		{
			// An earlier handler's cancel is respected. Choosing Cancel in the save prompt keeps
			// the form open.
			if (!e.Cancel) {
				e.Cancel = !TryToSaveChanges(true);
			}
		}

		/// <summary>
		/// Asynchronously places the input focus on the specified control.
		/// </summary>
		/// <param name="control">The <see cref="Control"/> the focus should change to.</param>
		public void FocusControlAsync(Control control)
		{
			FocusControlAsync(control, false);
		}

		/// <summary>
		/// Asynchronously places the input focus on the specified control and selects its entire content.
		/// </summary>
		/// <param name="control">The <see cref="Control"/> the focus should change to.</param>
		/// <param name="selectAll">Value indicating whether the content of the control should be selected.</param>
		public void FocusControlAsync(Control control, bool selectAll)
		{
			if (control == null) {
				throw new ArgumentNullException(nameof(control));
			}

			if (ContainerControl != null) {
				FocusHelper.FocusControlAsync(ContainerControl, control, selectAll);
			}
		}

		/// <summary>
		/// Tries to close the parent of this instance asynchronously. 
		/// This will usually put the form in a closing-state where the user can still cancel closing it himself.
		/// </summary>
		protected internal void TryCloseForm()
		{
			(ContainerControl as Form)?.Close();
		}

		/// <exclude/>
		protected virtual void OnEditParametersMerged(object sender, EventArgs e)
		{
			if (EditParameters.TryGetValue("ParentViewModel", out ViewModelBase parentViewModelParameter)) {
				// A ParentViewModel parameter that is present but null fails the assertion.
				parentViewModelParameter = JaltaliaAssert.IsNotNull(parentViewModelParameter, nameof(parentViewModelParameter));
				DetachFromParentViewModel();
				parentViewModel = new Jaltalia.Internal.WeakReference<ViewModelBase>(parentViewModelParameter);
				Object entity = parentViewModelParameter.RootEntity;
				// The parent's current changes are followed only if the parent had a root entity
				// at attach time; otherwise there is nothing to compare against.
				if (entity != null) {
					parentViewModelInitialEntity = new Jaltalia.Internal.WeakReference<object>(entity);
					parentViewModelParameter.mainBindingSource.ExtendedCurrentChanged += HandleParentViewModelCurrentChanged;
				}
				parentViewModelParameter.Disposed += HandleParentViewModelDisposed;
			}
			EditParametersMerged?.Invoke(sender, e);
		}

		private void DetachFromParentViewModel()
		{
			ViewModelBase oldParent = parentViewModel.Target;
			if (oldParent != null && !oldParent.WasDisposed) {
				oldParent.mainBindingSource.ExtendedCurrentChanged -= HandleParentViewModelCurrentChanged;
				oldParent.Disposed -= HandleParentViewModelDisposed;
			}
		}

		private void HandleParentViewModelCurrentChanged(object sender, ExtendedCurrentChangedEventArgs e)
		{
			// Closes only when the parent's root entity differs, by reference, from the one
			// captured at attach time. Both weak references must still be alive, and no rollback
			// may be in progress. During a rollback the owner rebinds its entities, and that
			// rebinding raises current-changed events that must not close this form.
			if (AutoCloseOnParentChanged && DataContextManager != null && DataContextManager.Owner.IsTemporaryUnbound == false && parentViewModelInitialEntity.IsAlive && parentViewModel.IsAlive && parentViewModel.Target?.RootEntity != parentViewModelInitialEntity.Target) {
				TryCloseForm();
			}
		}

		private void HandleParentViewModelDisposed(object sender, EventArgs e)
		{
			if (!WasDisposed) {
				TryCloseForm();
			}
		}

		protected CancellationToken CreateNewCancellationTokenSource()
		{
			// Operations holding a token from the previous source can no longer be cancelled
			// through Cancel.
			cancellationTokenSource?.Dispose();
			cancellationTokenSource = new CancellationTokenSource();
			return CurrentCancellationToken;
		}
		
		/// <summary>
		/// Before any source is created, the token is None and cannot be cancelled.
		/// </summary>
		protected internal CancellationToken CurrentCancellationToken
			=> cancellationTokenSource?.Token ?? CancellationToken.None;

		/// <summary>
		/// Gets the number of active asynchronous operations.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int BackgroundTaskCount {
			get => backgroundTaskCount;
			protected internal set {
				if (backgroundTaskCount == value) {
					return;
				}
				backgroundTaskCount = value;
				FirePropertyChanged(nameof(BackgroundTaskCount));
			}
		}

		/// <summary>
		/// Gets a value indicating whether an asynchronous operation is active.
		/// </summary>
		[DependsOn(nameof(BackgroundTaskCount))]
		public bool IsBackgroundTaskActive {
			get => BackgroundTaskCount > 0;
		}

		/// <summary>
		/// Instructs the currently running asynchronous operation of the instance to be cancelled asynchronously.
		/// </summary>
		protected internal void Cancel()
		{
			if (cancellationTokenSource == null) {
				throw new InvalidOperationException(FormErrors.CancellationNotPossible);
			}
			// Cancel runs on the thread pool, so registered cancellation callbacks do not run on
			// the calling UI thread. Faults are logged only.
			CancellationTokenSource source = cancellationTokenSource;
			Task.Run(
				() => {
					try {
						source?.Cancel();
					} catch (ObjectDisposedException) {
						// The source was already replaced; its operation is no longer current.
					}
				}
			).ContinueWith(
				task => logger.Error("HandleCancelError", task.Exception),
				CancellationToken.None,
				TaskContinuationOptions.OnlyOnFaulted,
				TaskScheduler.Default
			);
		}

		/// <summary>
		/// Schedules an asynchronous operation to be canceled after a given period of time.
		/// </summary>
		/// <param name="delay">The time span to wait before canceling the operation.</param>
		protected internal void CancelAfter(TimeSpan delay)
		{
			if (cancellationTokenSource == null) {
				throw new InvalidOperationException(FormErrors.CancellationNotPossible);
			}
			// Calling this again replaces the earlier delay.
			cancellationTokenSource.CancelAfter(delay);
		}

		/// <summary>
		/// Tries to save uncommitted changes to the store that are contained in the associated 
		/// <see cref="DataContextBase"/>. If save changes were made, a save dialog is shown.
		/// </summary>
		/// <returns>Returns <c>true</c> if no save changes were made or if the user clicked "Save" or "Revert" 
		/// and the operation was successful; otherwise <c>false</c>.
		/// </returns>
		/// <param name="disposeOnRevert"><c>true</c> if the <see cref="DataContextBase"/> should be disposed when the user 
		/// chooses to revert.</param>
		/// <param name="saveMessage">The message that is displayed to the user when the changes should be saved.</param>
		/// <param name="ignoreOwner">Value indicating whether the ownership of the DataContext should not have any influence on whether this method should have any effect.</param>
		public virtual bool TryToSaveChanges(bool disposeOnRevert = false, string saveMessage = null, bool ignoreOwner = false)
		{
			return TryToSaveChangesCore(disposeOnRevert, saveMessage, ignoreOwner);
		}

		private bool TryToSaveChangesCore(bool disposeOnRevert, string saveMessage, bool ignoreOwner) 
		{
			// A read-only view never prompts and always reports success.
			if (IsAlwaysReadOnly) {
				return true;
			}
			// Pending editor values are posted first so they count as changes.
			TryPostPendingEdits();
			// Without a manager, HasChanges is false. Unless ignoreOwner is set, only the owner of
			// the data context prompts, so views that share it do not ask twice.
			if (!HasChanges || (!ignoreOwner && !ReferenceEquals(dataContextManager?.Owner, this))) {
				return true;
			}
			if (saveMessage == null) {
				saveMessage = GetSaveChangesMessage(mainBindingSource);
			}
			SaveChangesDecision decision = MessageManager.Show<SaveChangesDecision>(saveMessage, FormMessages.Save, JaltaliaMessageIcon.Question, SaveChangesDecision.Save);
			switch (decision) {
				// Save and Revert both report success. Exceptions from the commit or revert
				// propagate to the caller.
				case SaveChangesDecision.Save 	: PerformSaveChanges(); return true;
				case SaveChangesDecision.Revert : PerformRevert(disposeOnRevert) ; return true;	
				case SaveChangesDecision.Cancel : return false;
				default							: throw BasicExceptionBuilder.SwitchClauseDefaultError(decision);
			}
		}

		protected virtual string GetSaveChangesMessage(ViewModelBindingSource bindingSource)
		{
			if (bindingSource == null) {
				throw new ArgumentNullException(nameof(bindingSource));
			}

			if (bindingSource.TryGetDisplayName(out string itemLabel)) {
				// For example, a display name of Order 12 is inserted as "(Order 12)". Without a
				// name, an empty string is inserted.
				return FormMessages.SaveChanges.FormatWith("(" + itemLabel + ")");
			}
			return FormMessages.SaveChanges.FormatWith(string.Empty);
		}

		protected virtual void PerformSaveChanges() 
		{
			DataContextManager.DataContext.Commit(true);
		}

		protected virtual void PerformRevert(bool disposeOnRevert) 
		{
			if (disposeOnRevert) {
				// Disposing unbinds the entities first; without dispose, a rollback reloads them
				// instead.
				DisposeDataContext();
			} else {
				Rollback(true);
			}
		}

		internal void TryCancelPendingEdits(BindingSource singleBindingSource = null)
		{
			ContainerControl?.TryCancelPendingEdits(singleBindingSource);
			// Cancels the edits of the given source only, or of every registered source when none
			// is given.
			IEnumerable<BindingSource> bindingSourcesToCancel  = (singleBindingSource != null) ? new BindingSource[] {singleBindingSource} : bindingSources;
			foreach (BindingSource bindingSource in bindingSourcesToCancel) {
				bindingSource.CancelEdit();
			}
		}

		/// <exclude/>
		internal void TryPostPendingEdits()
		{
			ContainerControl?.TryPostPendingEdits();
			foreach (ViewModelBindingSource bindingSource in bindingSources) {
				bindingSource.EndEdit();
			}
		}

		/// <exclude/>
		internal void TryRefreshGrids ()
		{
			ContainerControl?.TryRefreshGrids();
		}

		internal void RemoveEmptyRows(BindingSource singleBindingSource)
		{
			ContainerControl?.RemoveEmptyRows(singleBindingSource);
		}

		/// <exclude/>
		internal void DisposeDataContext()
		{
			UnbindEntities(true);
			// Entities are always unbound, but only the owner disposes the shared manager.
			if (ReferenceEquals(DataContextManager.Owner, this)) {
				DataContextManager.Dispose();
			}
		}

		public bool IsRollingBack => IsTemporaryUnbound; // public version of the property to make this state readable and semantically more meaningful

		internal bool IsTemporaryUnbound
		{
			get {
				// Non-owners report the owner's state, so a rollback started by the owner counts
				// for every view that shares the context.
				if (!ReferenceEquals(DataContextManager.Owner, this)) {
					return DataContextManager.Owner.IsTemporaryUnbound;
				}
				return temporaryUnbindMonitor.IsBusy;
			}
		}

		/// <summary>
		/// Rolls back all uncommitted changes to the store that are contained in the associated 
		/// <see cref="DataContextBase"/> and re-loads the entities in the new <see cref="DataContextBase"/>.
		/// </summary>
		/// <remarks>No save prompt is shown.</remarks><br/>
		/// <param name="releaseLocks">Sets whether optimistic locks should be released, <c>true</c> by default.</param>
		protected internal void Rollback(bool releaseLocks)
		{
			// While the monitor is held, IsTemporaryUnbound is true for this instance and for
			// every view sharing its data context. This suppresses the parent-change auto close
			// during unbind and rebind.
			using (ReentrancyMonitor.Helper helper = temporaryUnbindMonitor.Enter()) {
				TryCancelPendingEdits();
				// Only the owner unbinds, rolls back and rebinds. A non-owner delegates to the
				// owner, which also unbinds and rebinds this instance as one of its dependents.
				if (ReferenceEquals(DataContextManager.Owner, this)) {
					UnbindEntities(true);
					DataContextBase.Rollback(releaseLocks);
					BindEntities();
				} else {
					DataContextManager.Owner.Rollback(releaseLocks);
				}
			}
			// The checks suppressed during the rollback are replayed here, after the monitor is
			// released. A dependent whose parent entity really changed is then closed. The loop
			// runs over a copy because the handlers may close forms while it runs.
			if (!WasDisposed && ReferenceEquals(DataContextManager.Owner, this)) {
				foreach (ViewModelBase dependingViewModel in DataContextManager.DependentViewModels.ToList()) {
					dependingViewModel.HandleParentViewModelCurrentChanged(null, null);
				}
			}
		}

		protected internal void Rollback()
		{
			Rollback(false);
		}

		protected IDisposable UnbindEntities()
		{
			return new UnbindEntitiesSwitch(this, temporaryUnbindMonitor);
		}

		internal void UnbindEntities(bool forgetAddedEntities)
		{
			if (ReferenceEquals(DataContextManager.Owner, this)) {
				// Dependents are unbound before the own binding sources. BindEntities binds in the
				// reverse order.
				foreach (ViewModelBase dependingViewModel in DataContextManager.DependentViewModels) {
					dependingViewModel.UnbindEntities(forgetAddedEntities);
				}
			}

			foreach (ViewModelBindingSource bindingSource in bindingSources) {
				bindingSource.Unbind(forgetAddedEntities);
			}
		}

		internal void BindEntities()
		{
			foreach (ViewModelBindingSource bindingSource in bindingSources) {
				bindingSource.Bind();
			}

			if (ReferenceEquals(DataContextManager.Owner, this)) {
				foreach (ViewModelBase dependingViewModel in DataContextManager.DependentViewModels) {
					dependingViewModel.BindEntities();
				}
			}
		}

		internal void RegisterBindingSource(ViewModelBindingSource viewModelBindingSource)
		{
			bindingSources.Add(viewModelBindingSource);
		}

		internal void UnregisterBindingSource(ViewModelBindingSource viewModelBindingSource)
		{
			bindingSources.Remove(viewModelBindingSource);
		}

		internal void SetRootDataSource(object dataSource)
		{
			mainBindingSource.DataSource = dataSource;
		}

		#region IViewModel Members

		public bool IsLoadingRootEntity => mainBindingSource.IsLoadingEntity;

		public void SetRootEntity(IBusinessEntity entity, bool isAlwaysReadOnly, bool? checkExistingForm = null)
		{
			// Setting the current entity again does nothing, and IsAlwaysReadOnly stays unchanged.
			if (mainBindingSource.IsCurrentEntity(entity)) {
				return;
			}
			IsAlwaysReadOnly = isAlwaysReadOnly;
			bool ownsDataContext = !isAlwaysReadOnly;

			// The entity's writable context is adopted only if no manager exists yet. An existing
			// manager is kept as it is.
			if (!isAlwaysReadOnly && entity != null && !((IDataContextAware)entity).Context.IsReadOnly && dataContextManager == null) {
				SetDataContext(((IDataContextAware)entity).Context.AsWritable, true);
				ownsDataContext = true;
			}

			// Unless given, checkExistingForm follows whether this instance owns the data context.
			mainBindingSource.SetBusinessEntity(entity, checkExistingForm ?? ownsDataContext);
		}

		public void SetRootEntity(IBusinessEntity entity, ViewModelBase dataContextMaster, bool takeDataContextOwnership)
		{
			if (mainBindingSource.IsCurrentEntity(entity)) {
				return;
			}
			if (entity == null) {
				throw new ArgumentNullException(nameof(entity));
			}
			if (dataContextMaster == null) {
				throw new ArgumentNullException(nameof(dataContextMaster));
			}

			// Switching to another context with unsaved changes prompts the user. Cancel throws;
			// Save or Revert lets the switch go on.
			if (HasChanges && !ReferenceEquals(DataContextManager.DataContext, ((IDataContextAware)entity).Context) && !TryToSaveChanges()) {
				throw new InvalidOperationException(FormErrors.DataContextWithChangesExists);
			}

			ViewModelBindingSourceSpecification.CheckBusinessEntityAssignable(mainBindingSource);
			// Shares the master's manager. The setter disposes the previous manager if this
			// instance owned it.
			DataContextManager = dataContextMaster.DataContextManager;

			if (takeDataContextOwnership) {
				dataContextManager.Owner = this;
			}
			mainBindingSource.LoadBusinessEntity(entity, takeDataContextOwnership);
		}

		/// <exception cref="InvalidOperationException">This <see cref="IViewModel"/> instance has uncommitted changes that could not be saved.</exception>
		public void SetDataContext(DataContext context, bool takeDataContextOwnership)
		{
			if (context == null) {
				throw new ArgumentNullException(nameof(context));
			}

			if (HasChanges && !ReferenceEquals(DataContextManager.DataContext, context) && !TryToSaveChanges()) {
				throw new InvalidOperationException(FormErrors.DataContextWithChangesExists);
			}

			// An existing manager for the context is reused. A new manager is owned by this
			// instance.
			if (!DataContextManager.TryGet(context, out DataContextManager dcManager)) {
				dcManager = new DataContextManager(this, context);
			} else if (takeDataContextOwnership) {
				dcManager.Owner = this;
			}
			DataContextManager = dcManager;
		}

		public bool TryClear()
		{
			if (!TryToSaveChanges()) {
				return false;
			}
			// Dispose events are no longer followed, but the manager reference is kept.
			DataContextManager.UnsubscribeDisposeEvents(this);
			UnbindEntities(true);
			return true;
		}

		/// <exclude/>
		public void Clear()
		{
			if (!TryClear()) {
				throw new InvalidOperationException(FormErrors.DataContextWithChangesExists);
			}
		}

		#endregion

		/// <exclude/>
		protected bool CanMarshalCallbacks => ContainerControl != null && !ContainerControl.IsDisposed && ContainerControl.IsHandleCreated;

		/// <summary>
		/// Gets or sets the <see cref="ContainerControl"/> that this instance is connected to. Use this property to indicate that the <see cref="ContainerControl"/> does not inherit the <see cref="ViewModelBase"/> but aggregates the respective instance in a member.
		/// </summary>
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public ContainerControl ContainerControl 
		{
			get => containerControl;
			set {
				containerControl = value;
				// The Load handler removes itself on first call, so ContainerControlLoad fires
				// once for each assignment.
				if (containerControl is Form parentForm) {
					parentForm.Load += OnContainerControlLoad;
				} else if (containerControl is UserControl containerControlUserControl) {
					containerControlUserControl.Load += OnContainerControlLoad;
				}
				FirePropertyChanged("ContainerControl");
			}
		}

		public event EventHandler ContainerControlLoad;

		private void OnContainerControlLoad(object sender, EventArgs e)
		{
			// The event is raised only at runtime, never in the designer.
			if (ContainerControlLoad != null && EnvironmentHelper.IsRuntimeMode) {
				ContainerControlLoad(this, EventArgs.Empty);
			}
			if (containerControl is Form parentForm) {
				parentForm.Load -= OnContainerControlLoad;
			} else if (containerControl is UserControl containerControlUserControl) {
				containerControlUserControl.Load -= OnContainerControlLoad;
			}
		}

		/// <summary>
		/// Gets or sets the site of the component.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override ISite Site 
		{
			get => base.Site;
			set {
				base.Site = value;
				// In the designer, the root component becomes the container unless one is already
				// set.
				if (ContainerControl == null) {
					IDesignerHost host = value?.GetService(typeof(IDesignerHost)) as IDesignerHost;
					ContainerControl = host?.RootComponent as ContainerControl;
				}
			}
		}

		#region IViewModel Members

		IEnumerable<FieldInfo> IViewModel.GetFieldInfos(Type fieldType)
		{
			return GetType().GetFieldInfos(fieldType);
		}

		ViewModelBindingSource IViewModel.RootBindingSource => mainBindingSource;
		
		ViewModelBase IViewModel.RealViewModel => this;

		BindingSource IViewModel.GetBindingSourceByName(string bindingSourceName)
		{
			// no check for validity is required since the respective members were already checked by the designers
            return this.GetFieldValue<BindingSource>(bindingSourceName);
		}

		CommandProvider IViewModel.GetCommandProviderByName(string commandProviderName)
		{
			return this.GetFieldValue<CommandProvider>(commandProviderName);
		}

		/// <summary>
		/// Never raised, because this instance is its own real view model.
		/// </summary>
		event EventHandler IViewModel.RealViewModelChanged
		{
			add {}
			remove {}
		}
		#endregion

		#region ISupportInitialize Members
		/// <exclude/>
		public void BeginInit()
		{}

		/// <exclude/>
		public void EndInit()
		{
			// Registered after designer initialization so ContainerControl is set. If the control
			// has no form yet, no save prompt is wired.
			RegisterFormClosing(ContainerControl);
		}
		#endregion

		/// <exclude/>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <exclude/>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) 
		{
			PropertyChanged?.Invoke(this, args);	
		}

		/// <exclude/>
		protected void FirePropertyChanged([CallerMemberName]string propertyName = "")
		{
			// Marshals to the creation thread when needed, so binding handlers run on the UI
			// thread.
			if (mainBindingSource.MustMarshalEvents) {
				mainBindingSource.ExecuteInCreationThread(
					() => FirePropertyChangedCore(propertyName)
				);
			} else {
				FirePropertyChangedCore(propertyName);
			}
		}

		private void FirePropertyChangedCore(string propertyName)
		{
			// A marshalled call may run after disposal; it then raises nothing.
			if (WasDisposed) {
				return;
			}
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
			// Fans out one level. For example, a change of BackgroundTaskCount also raises
			// IsBackgroundTaskActive.
			if (!propertyName.IsNullOrEmpty() && Dependencies.TryGetValue(propertyName, out IList<PropertyChangedEventArgs> args)) {
				foreach (PropertyChangedEventArgs arg in args) {
					OnPropertyChanged(arg);
				}
			}
		}

		/// <summary>
		/// Built once per instance, on first use.
		/// </summary>
		private Dictionary<string, IList<PropertyChangedEventArgs>> Dependencies => LazyInitializer.EnsureInitialized(ref dependencies, CreateDependencies);

		private Dictionary<string, IList<PropertyChangedEventArgs>> CreateDependencies()
		{
			// Maps each property named in a DependsOn attribute to the properties declaring it.
			// Names that match no property are dropped by the join.
			IList<PropertyInfo> directProperties = GetType().GetPropertyInfos(typeof(object), true).ToList();
			return (
				from b in from property in directProperties 
						  from attribute in property.GetCustomAttributes<DependsOnAttribute>(false)
						  select new {property, attribute}
				join dependingProperty in directProperties on b.attribute.Name equals dependingProperty.Name
				select new { b, dependingProperty }
			).GroupBy(
				b => b.dependingProperty.Name,
				b => b.b.property.Name
			).ToDictionary(
				grouping => grouping.Key,
				grouping => (IList<PropertyChangedEventArgs>)(
					from name in grouping
					select new PropertyChangedEventArgs(name)
				).ToList()
			);
		}

		internal void ContextDisposing()
		{
			// Only views using another owner's context unbind here.
			if (!ReferenceEquals(dataContextManager?.Owner, this)) {
				UnbindEntities(true);
			}
		}

		internal void ContextDisposed()
		{
			TryCloseForm();
		}

		public static Task TryAsync(Func<Task> action, CancellationToken cancellationToken = default) 
		{
			return ExceptionMonitor.TryAsync(action, cancellationToken);
		}

		public async Task ExecuteInBackgroundAsync(Func<Task> action) 
		{
            // ConfigureAwait(true) keeps the decrement on the captured context. The finally
            // decrements even when the action faults or is cancelled.
            BackgroundTaskCount++;
            try {
                await TryAsync(action, CurrentCancellationToken).ConfigureAwait(true);
            } finally {
				BackgroundTaskCount--;
			}
		}
		
	}
}
