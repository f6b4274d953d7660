/*
 * Binds a form's or user control's controls to a binding source that a view model looks up by
 * name, and passes the inner source's events on as its own. Setting ViewModel or
 * ViewModelBindingSourceName, or a change of the view model's real view model, calls
 * BindDataSource. That method swaps DataSource to the inner source, replaces the base currency
 * manager by reflection and moves event subscriptions from the old inner source to the new one.
 * From BeginInit to the end of EndInitCore, isInitializing defers these rebinds and drops
 * list-change notifications. The container's Load event finishes the setup, and each change of the
 * current item runs an entity permission check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.Locking;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Printing;
using Jaltalia.Reflection;
using Jaltalia.Security;
using Jaltalia.Windows.Forms.DataBinding.Interfaces;
using Jaltalia.Windows.Forms.EntitySupport.Internal;
using Jaltalia.Windows.Forms.Interfaces;
using Jaltalia.Windows.Forms.Internal;

namespace Jaltalia.Windows.Forms
{
    /// <summary>
    /// Stellt für Controls den Datenkontext bereit und steuert den generischen Datenzugriff.
    /// </summary>
    [ToolboxItem(true), ToolboxBitmap(typeof(FormMessages), "Design.BindingSourceProxy.bmp")]
    public sealed class BindingSourceProxy : JaltaliaBindingSourceBase, IBindingSource, ISupportInitialize, DevExpress.Data.IDisplayNameProvider
    {
        /// <summary>
        /// One error provider per proxy, hidden from designer serialization. OnDataSourceChanged
        /// and OnDataMemberChanged keep its DataSource and DataMember in step with the proxy, and
        /// HandleErrorProviderBindingError handles lock failures it reports.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider ErrorProvider { get; } = new DevExpress.XtraEditors.DXErrorProvider.DXErrorProvider();

        /// <summary>
        /// Lets HandleCurrentChanged skip the permission check when a current-item change re-enters
        /// while a check is still running.
        /// </summary>
        private readonly ReentrancyMonitor currentChangedMonitor = new ReentrancyMonitor();

        /// <summary>
        /// Holds one delegate to CreateInterceptor, so every instance hands the same factory to its
        /// ControlManipulator.
        /// </summary>
        private static readonly Func<IBindingInfo, IBindingInterceptor> createInterceptor;
        private static readonly Action<BindingSource> baseBeginInit;
        private static readonly Action<BindingSource> baseEndInit;

        /// <summary>
        /// Runs once, when the type is first used. BindingSource implements ISupportInitialize
        /// explicitly, so those methods are named after the interface's full name plus the method
        /// name. Keeping them as delegates lets BeginInit and EndInit here call the base behaviour,
        /// even though this class re-implements the interface.
        /// </summary>
        static BindingSourceProxy()
        {
            createInterceptor = CreateInterceptor;

            // Sets a static hook on FrameworkConfig, so this one assignment applies to the whole
            // process, not to a single proxy.
            FrameworkConfig.GetReadOnlyProperties = GuiEditableExtensions.GetReadOnlyProperties;

            string supportInitializeName = typeof(ISupportInitialize).FullName;
            string beginInitName = supportInitializeName + ".BeginInit";
            string endInitName = supportInitializeName + ".EndInit";
            // The interface map's target methods are BindingSource's implementing methods; their
            // names are compared with the two explicit names built above.
            foreach (MethodInfo method in typeof(BindingSource).GetInterfaceMap(typeof(ISupportInitialize)).TargetMethods)
            {
                if (method.Name == beginInitName)
                    baseBeginInit = method.CreateDelegate<Action<BindingSource>>();
                if (method.Name == endInitName)
                    baseEndInit = method.CreateDelegate<Action<BindingSource>>();
            }
        }

        /// <summary>
        /// Created in the constructor and notified of data source, current item and container load
        /// changes; disposed together with the proxy.
        /// </summary>
        private readonly ControlManipulator controlManipulator;
        private IViewModel viewModel;
        /// <summary>
        /// Key passed to the view model's GetBindingSourceByName. CanConnect is false while it is
        /// null or empty.
        /// </summary>
        private string viewModelBindingSourceName;
        private ContainerControl containerControl;
        /// <summary>
        /// True from BeginInit until EndInitCore has bound the data source. While it is set,
        /// setters and RealViewModelChanged do not rebind and OnListChanged drops notifications.
        /// </summary>
        private bool isInitializing;

        /// <summary>
        /// Name of the base BindingSource's private field that WireNewCurrencyManager reads and
        /// overwrites by reflection.
        /// </summary>
        private const string currencyManagerFieldName = "currencyManager";


        public BindingSourceProxy(): this(null)
        {
        }

        [DefaultValue(true)]
        [Description("Soll das Control für die Key-Property fett dargestellt werden")]
        public bool IsKeyBold { get; set; } = true;

        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="BindingSourceProxy"/>-Klasse und verknüpft sie mit einer Komponente.
        /// </summary>
        /// <param name="container">Das <see cref="IContainer"/>, das die neue <see cref="BindingSourceProxy"/> enthält.</param>
        public BindingSourceProxy(IContainer container) : base(container)
        {
            // Permission checks start switched on, matching the DefaultValue(true) on the
            // property.
            IsPermissionCheckEnabled = true;
            controlManipulator = new ControlManipulator(this, createInterceptor);
            ErrorProvider.BindingError += HandleErrorProviderBindingError;
        }

        private static IBindingInterceptor CreateInterceptor(IBindingInfo info)
        {
            // Binding infos without a Binding get no interceptor, so only real Windows Forms
            // bindings are wrapped.
            return info.Binding == null ? null : new FieldBindingInterceptor(info.Binding);
        }

        /// <summary>
        /// All three conditions must hold. For example, with a view model but a null source name
        /// this is false, and CurrencyManager and GetRelatedCurrencyManager fall back to the base
        /// implementation.
        /// </summary>
        internal bool CanConnect => !IsDisposed && ViewModel?.RealViewModel != null && !viewModelBindingSourceName.IsNullOrEmpty();

        /// <summary>
        ///  Gets the <see cref="CurrencyManager"/> for this <see cref="BindingSourceProxy"/> instance.
        /// </summary>
        public override CurrencyManager CurrencyManager
        {
            get
            {
                // When connected, the inner source's manager is returned, so controls bound to the
                // proxy share its position with the view model's binding source.
                if (!IsDisposed && CanConnect)
                    return ConnectedBindingSource.CurrencyManager;

                return base.CurrencyManager;
            }
        }

        /// <summary>
        /// Gibt an, ob der Proxy das Ändern des Primärschlüssels zulässt.
        /// </summary>
        [Browsable(false)]
        public bool IsKeyEditable
        {
            get
            {
                // The key is editable only when the proxy sits on a ViewModelBindingSource that is
                // not cascaded and whose data context has no pending changes. A null data context
                // counts as unchanged.
                var source = this.DataSource as ViewModelBindingSource;
                if (source == null)
                    return false;

                var context = source.DataContext;
                return !source.IsCascaded && (context == null || !context.HasChanges);
            }
        }

        [DefaultValue(true)]
        [Description("gibt an, ob der Proxy Rechteprüfungen durchführen soll")]
        public bool IsPermissionCheckEnabled { get; set; }

        /// <summary>
        /// Ruft das <see cref="IViewModel"/> ab oder legt es fest, mit dem dieses <see cref="BindingSourceProxy"/> verknüpft ist.
        /// </summary>
        public IViewModel ViewModel
        {
            get
            {
                ThrowIfDisposed();
                return viewModel;
            }
            set
            {
                // Assigning the same instance again returns here, before the dispose check, so the
                // handler is not subscribed twice.
                if (value == viewModel)
                    return;

                ThrowIfDisposed();

                // Unsubscribe from the old view model first, so it no longer triggers rebinds of
                // this proxy.
                if (viewModel != null)
                    viewModel.RealViewModelChanged -= viewModel_RealViewModelChanged;

                viewModel = value;

                if (viewModel != null)
                    viewModel.RealViewModelChanged += viewModel_RealViewModelChanged;
                else if (EnvironmentHelper.IsDesignMode) // Viewmodel muss im Designer mit dem Namen verknüpft bleiben
                    viewModelBindingSourceName = null;

                // During initialization the bind is deferred; EndInitCore calls BindDataSource
                // once all properties are set.
                if (isInitializing == false)
                    BindDataSource();
            }
        }

        /// <summary>
        /// Throws if the source name or the view model is missing. Otherwise it returns the current
        /// DataSource when that is already a BindingSource, or binds now. The result can still be
        /// null when the view model has no source by that name.
        /// </summary>
        internal BindingSource ConnectedBindingSource
        {
            get
            {
                ThrowIfDisposed();

                if (viewModelBindingSourceName.IsNullOrEmpty())
                    throw new InvalidOperationException(FormErrors.MissingPropertyValue.FormatWith("ViewModelBindingSourceName"));

                CheckViewModel();
                return this.DataSource as BindingSource ?? BindDataSource();
            }
        }

        /// <summary>
        /// Ruft den Namen der BindingSource im ViewModel ab oder legt ihn fest.
        /// </summary>
        [DefaultValue((string)null)]
        [TypeConverter(typeof(Design.ViewModelBindingSourceNameTypeConverter))]
        public string ViewModelBindingSourceName
        {
            get
            {
                // After disposal it reports an empty string instead of the stored name.
                return IsDisposed ? string.Empty : viewModelBindingSourceName;
            }
            set
            {
                if (IsDisposed)
                    return;

                if (viewModelBindingSourceName == value)
                    return;

                viewModelBindingSourceName = value;
                if (isInitializing == false)
                    BindDataSource();
            }
        }

        /// <summary>
        /// Mirrors WireViewModelBindingSourceEvents handler for handler, so a replaced inner source
        /// stops calling into this proxy.
        /// </summary>
        private void UnwireViewModelBindingSourceEvents(ViewModelBindingSource source)
        {
            if (source == null)
                return;

            source.AddingNew -= ViewModelBindingSource_AddingNew;
            source.CurrentEntityMemberChanged -= ViewModelBindingSource_CurrentEntityMemberChanged;
            source.CurrentEntityMemberChanging -= ViewModelBindingSource_CurrentEntityMemberChanging;
            source.DataContextNotification -= ViewModelBindingSource_DataContextNotification;
            // The view model is read from the source at unwire time, so the PropertyChanged
            // handler comes off the view model the source currently holds.
            var viewModel = source.ViewModel;
            if (viewModel != null)
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void WireViewModelBindingSourceEvents(ViewModelBindingSource source)
        {
            if (source == null)
                return;

            source.AddingNew += ViewModelBindingSource_AddingNew;
            source.CurrentEntityMemberChanged += ViewModelBindingSource_CurrentEntityMemberChanged;
            source.CurrentEntityMemberChanging += ViewModelBindingSource_CurrentEntityMemberChanging;
            source.DataContextNotification += ViewModelBindingSource_DataContextNotification;
            var viewModel = source.ViewModel;
            // The view model's PropertyChanged is what lets ViewModel_PropertyChanged clear error
            // marks.
            if (viewModel != null)
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Subscribed by the ContainerControl setter. It throws when no ViewModel is set and binds
        /// only if nothing has been bound yet.
        /// </summary>
        internal void ContainerControl_Load(object sender, EventArgs e)
        {
            CheckViewModel();

            if (DataSource == null)
                BindDataSource();

            ErrorProvider.ContainerControl = ContainerControl;
            ((ISupportInitialize)ErrorProvider).EndInit();
            // The manipulator is told about the loaded container only after the data source and
            // the error provider are in place.
            controlManipulator.ContainerControlLoaded();

            // Unsubscribes itself, so later Load events of the same container do not repeat the
            // setup.
            if (containerControl is Form)
                ((Form)containerControl).Load -= ContainerControl_Load;
            else if (containerControl is UserControl)
                ((UserControl)containerControl).Load -= ContainerControl_Load;
        }

        /// <summary>
        /// The view model now exposes a different real view model, so the named source must be
        /// looked up again.
        /// </summary>
        private void viewModel_RealViewModelChanged(object sender, EventArgs e)
        {
            if (isInitializing == false)
                BindDataSource();
        }

        /// <summary>
        /// This and the three handlers below re-raise the inner source's events as the proxy's own,
        /// and ignore them once the proxy is disposed.
        /// </summary>
        private void ViewModelBindingSource_AddingNew(object sender, AddingNewEventArgs args)
        {
            if (IsDisposed)
                return;

            OnAddingNew(args);
        }

        private void ViewModelBindingSource_CurrentEntityMemberChanged(object sender, MemberChangedEventArgs e)
        {
            if (IsDisposed)
                return;

            OnCurrentEntityMemberChanged(sender, e);
        }

        private void ViewModelBindingSource_CurrentEntityMemberChanging(object sender, MemberChangingEventArgs e)
        {
            if (IsDisposed)
                return;

            OnCurrentEntityMemberChanging(sender, e);
        }

        private void ViewModelBindingSource_DataContextNotification(object sender, DataContextNotificationEventArgs e)
        {
            if (IsDisposed)
                return;

            OnDataContextNotification(sender, e);
        }

        private void HandleErrorProviderBindingError(object sender, BindingCompleteEventArgs e)
        {
            // A lock failure while writing a value cancels the binding completion. Then, on the
            // thread that created the proxy, it raises PropertyChanged for the bound member on the
            // current entity, so the binding can pick up the entity's value again.
            if (e.Exception is LockFailedException)
            {
                e.Cancel = true;
                ExecuteInCreationThread(() =>
                {
                    var entity = Current as IBusinessEntity;
                    entity?.FirePropertyChanged(e.Binding?.BindingMemberInfo.BindingMember);
                });
            }
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clears errors only when the proxy's view model implements
            // IAllowErrorProviderClearing and allows a reset for this property name; a null
            // property name is ignored.
            if (IsDisposed || !(this.ViewModel is IAllowErrorProviderClearing allowV) || e.PropertyName == null || !allowV.AllowErrorResetOnPropertyChanged(e.PropertyName))
                return;

            // Matches on BindingField, the last part of the binding member. For example, a change
            // of "Name" clears controls bound to "Name" and to "Address.Name". ToList takes a
            // snapshot before SetError changes the set of controls with errors.
            var bindings = this.ErrorProvider.GetControlsWithError().SelectMany(control => control.DataBindings.OfType<Binding>().Where(binding => binding.BindingMemberInfo.BindingField == e.PropertyName)).ToList();
            foreach (var binding in bindings)
                this.ErrorProvider.SetError(binding.Control, string.Empty);
        }

        /// <summary>
        /// With no source found, DataSource stays as it is and is returned if it is a
        /// BindingSource. Otherwise the order is: unwire the old inner source, assign DataSource
        /// (this runs OnDataSourceChanged), swap the currency manager, then wire the new source.
        /// The same source as before changes nothing.
        /// </summary>
        private BindingSource BindDataSource()
        {
            var viewModelBindingSource = GetViewModelBindingSource();
            if (viewModelBindingSource == null)
                return this.DataSource as BindingSource;

            if (viewModelBindingSource != this.DataSource)
            {
                UnwireViewModelBindingSourceEvents(this.DataSource as ViewModelBindingSource);
                this.DataSource = viewModelBindingSource;

                WireNewCurrencyManager();
                WireViewModelBindingSourceEvents(viewModelBindingSource as ViewModelBindingSource);
            }

            return viewModelBindingSource;
        }

        /// <summary>
        /// A read-only entity needs View permission and any other entity needs Edit. A failed check
        /// is caught in HandleCurrentChanged.
        /// </summary>
        private void CheckEntityPermission()
        {
            if (IsDisposed || this.IsPermissionCheckEnabled == false || this.Current == null)
                return;

            if (this.Current is IBusinessEntity entity)
                PermissionContext.CheckEntityPermission(entity, entity.IsReadOnly ? EntityPermission.View : EntityPermission.Edit);
        }

        private void CheckViewModel()
        {
            if (viewModel == null)
                throw new InvalidOperationException(FormErrors.MissingPropertyValue.FormatWith("ViewModel"));
        }

        /// <summary>
        /// Returns null when disposed or when CanConnect is false, so callers can treat null as
        /// "not connectable yet".
        /// </summary>
        private BindingSource GetViewModelBindingSource()
        {
            return IsDisposed || this.CanConnect == false
                ? null
                : viewModel.GetBindingSourceByName(viewModelBindingSourceName);
        }

        /// <summary>
        /// Same fallback rule as the CurrencyManager property: the inner source when connected,
        /// otherwise the base.
        /// </summary>
        public override CurrencyManager GetRelatedCurrencyManager(string dataMember)
        {
            if (!IsDisposed && CanConnect)
                return ConnectedBindingSource.GetRelatedCurrencyManager(dataMember);

            return base.GetRelatedCurrencyManager(dataMember);
        }

        protected sealed override void HandleCurrentChanged()
        {
            // A re-entrant call returns here and also skips the base handling and the manipulator
            // update.
            if (currentChangedMonitor.IsBusy || IsDisposed)
                return;

            // The monitor covers only the permission check; base handling and the manipulator run
            // after the guard is released.
            using (currentChangedMonitor.Enter())
            {
                try
                {
                    CheckEntityPermission();
                }
                catch (UnauthorizedAccessException ex)
                {
                    // The exception is handled and then rethrown, so the base handling and the
                    // manipulator update do not run for a denied entity.
                    HandleUnauthorizedAccessException(ex);
                    throw;
                }
            }

            base.HandleCurrentChanged();
            controlManipulator.CurrentChanged();
        }

        /// <summary>
        /// Reports the exception to the exception monitor. If the container, or its parent form, is
        /// an edit form still loading its root entity, it clears the root data source.
        /// </summary>
        private void HandleUnauthorizedAccessException(UnauthorizedAccessException exception)
        {
            ExceptionMonitor.TryHandleException(exception);

            IJaltaliaEditFormInternal dialog = (ContainerControl as IJaltaliaEditFormInternal) ?? (ContainerControl?.ParentForm as IJaltaliaEditFormInternal);
            if (dialog != null && dialog.IsLoadingRootEntity)
                dialog.MainViewModel.SetRootDataSource(null);
        }

        protected sealed override void OnDataMemberChanged(EventArgs e)
        {
            if (IsDisposed)
                return;

            base.OnDataMemberChanged(e);
            // The error provider follows the proxy's DataMember, so errors map onto the same
            // member path.
            ErrorProvider.DataMember = DataMember;
        }

        protected sealed override void OnDataSourceChanged(EventArgs e)
        {
            if (IsDisposed)
                return;

            base.OnDataSourceChanged(e);
            // In the designer only the base handling runs: no error provider wiring and no
            // configuration check.
            if (EnvironmentHelper.IsDesignMode)
                return;

            ErrorProvider.DataSource = DataSource;
            CheckDesignerConfiguration();

            // During initialization EndInitCore notifies the manipulator once, instead of once per
            // property assignment.
            if (!isInitializing)
                controlManipulator.DataSourceChanged();
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // List-change notifications raised while properties are still being assigned during
            // initialization are dropped.
            if (isInitializing == false)
                base.OnListChanged(e);
        }

        /// <summary>
        /// Aktualisiert read-only Controls.
        /// </summary>
        public void RevaluateReadOnlyControls()
        {
            if (!IsDisposed)
                controlManipulator.RevaluateReadOnlyControls();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void DisableFieldBindingSupport()
        {
            if (!IsDisposed)
                controlManipulator.DisableFieldBindingSupport();
        }

        /// <summary>
        /// Finds the control info for this control and member name that also implements
        /// ITooltipExtender. Returns null if there is none or the proxy is disposed.
        /// </summary>
        internal ITooltipExtender TryGetTooltipExtender(Control control, IMemberInfo memberInfo)
        {
            return IsDisposed
                ? null
                : controlManipulator.AllControlInfos.FirstOrDefault(info => info is ITooltipExtender && info.Control == control && info.MemberName == memberInfo.MemberName) as ITooltipExtender;
        }

        private void WireNewCurrencyManager()
        {
            // The base class keeps its own currency manager in a private field; when the data
            // source switches to an inner binding source, the old manager is unwired and released
            // and the field is overwritten by reflection so that events come from the connected
            // manager.
            // Mono's BindingSource has no such field: its own manager, over the connected source, stays wired.
            var oldCurrencyManager = this.GetFieldValueOrDefault<CurrencyManager>(currencyManagerFieldName);
            // Null when the base class lacks the field or has no manager yet; then nothing is
            // swapped.
            if (oldCurrencyManager == null)
                return;
            var newCurrencyManager = this.CurrencyManager;
            // Rebinding to a source that yields the same manager needs no rewiring.
            if (oldCurrencyManager == newCurrencyManager)
                return;

            // The old manager is unwired and released before the new one is wired, so no events
            // arrive from both. The field is written last.
            this.Invoke("UnwireCurrencyManager", oldCurrencyManager);
            oldCurrencyManager.Invoke("Release");

            this.Invoke("WireCurrencyManager", newCurrencyManager);
            this.SetFieldValue(currencyManagerFieldName, newCurrencyManager);
        }

        /// <summary>
        /// Setzt verwaltete und nicht verwaltete Ressourcen zurück.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c>, um sowohl verwaltete als auch Ressourcen mit nicht verwalteten Ressourcen zurückzusetzen. 
        /// <c>false</c>,  um ausschließlich Nicht verwaltete Ressourcen zurückzusetzen.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The manipulator and error provider are released only on the first disposing call;
            // later calls skip this block.
            if (disposing && !IsDisposed)
            {
                controlManipulator.Dispose();
                ErrorProvider.BindingError -= HandleErrorProviderBindingError;
                ErrorProvider.Dispose();
            }

            if (disposing)
            {
                UnwireViewModelBindingSourceEvents(this.DataSource as ViewModelBindingSource);
                // Whatever manager the getter now returns, the connected one or the base one, is
                // unwired from the proxy.
                CurrencyManager oldCurrencyManager = this.CurrencyManager;
                if (oldCurrencyManager != null)
                    this.Invoke("UnwireCurrencyManager", oldCurrencyManager);
            }

            base.Dispose(disposing);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void BeginInit()
        {
            // The flag is set before the base BeginInit, so designer-generated property
            // assignments that follow do not trigger rebinds.
            isInitializing = true;
            baseBeginInit(this);
            ((ISupportInitialize)ErrorProvider).BeginInit();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void EndInit()
        {
            // The looked-up BindingSource is used through ISupportInitializeNotification. If it is
            // not initialized yet, EndInitCore waits for its Initialized event.
            ISupportInitializeNotification viewModelBindingSource = this.GetViewModelBindingSource();
            if (viewModelBindingSource != null && viewModelBindingSource.IsInitialized == false) // Innere BS kommt mit EndInit des Proxys irgendwie nicht in Initialized
            {
                viewModelBindingSource.Initialized += source_Initialized;
                return;
            }

            this.EndInitCore();
        }

        /// <summary>
        /// Bind first, then finish the base initialization, then clear the flag. The manipulator is
        /// notified last, with the final data source.
        /// </summary>
        private void EndInitCore()
        {
            BindDataSource();
            baseEndInit(this);
            isInitializing = false;
            controlManipulator.DataSourceChanged();
        }

        /// <summary>
        /// Unsubscribes from the source it finds now, then finishes the deferred EndInit.
        /// </summary>
        private void source_Initialized(object sender, EventArgs e)
        {
            ISupportInitializeNotification viewModelBindingSource = this.GetViewModelBindingSource();
            if (viewModelBindingSource != null)
                viewModelBindingSource.Initialized -= source_Initialized;

            this.EndInitCore();
        }

        [Browsable(false)]
        public ContainerControl ContainerControl
        {
            get
            {
                ThrowIfDisposed();
                return containerControl;
            }
            set
            {
                // The same container again returns early, avoiding a second Load subscription.
                if (containerControl == value)
                    return;

                ThrowIfDisposed();

                containerControl = value;

                // In the designer no Load handler is attached; Site assigns the root component
                // here.
                if (EnvironmentHelper.IsDesignMode)
                    return;

                // Only forms and user controls are accepted, because the setup runs from their
                // Load event; any other container throws.
                if (containerControl is Form)
                    ((Form)containerControl).Load += ContainerControl_Load;
                else if (containerControl is UserControl)
                    ((UserControl)containerControl).Load += ContainerControl_Load;
                else
                    throw new InvalidOperationException(FormErrors.BindingSourceProxyOnlySupportsContainerControls);
            }
        }
        object IBindingSource.ContainerControl => ContainerControl;

        public sealed override ISite Site
        {
            get
            {
                return base.Site;
            }
            set
            {
                // Resiting with the same site does nothing.
                if (base.Site == value)
                    return;

                base.Site = value;

                if (value != null)
                {
                    // Only in a designer host: the root component becomes the container. A root
                    // that is neither a container control nor a report is rejected.
                    var designerHost = value.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (designerHost != null)
                    {
                        ContainerControl = designerHost.RootComponent as ContainerControl;
                        if (ContainerControl == null && designerHost.RootComponent is IJaltaliaReport == false)
                            throw new NotSupportedException(FormErrors.BindingSourceProxyOnlySupportsContainerControls);
                    }
                }
            }
        }

        /// <summary>
        /// Empty string while the proxy cannot connect; otherwise the inner source's DataMember.
        /// </summary>
        string IBindingSource.MemberName => CanConnect ? this.ConnectedBindingSource.DataMember : String.Empty;

        /// <summary>
        /// When the proxy's list is itself a BindingSource, its underlying list; otherwise null.
        /// </summary>
        IList IBindingSource.RealList => (List as BindingSource)?.List;

        Type IBindingSource.ListItemType
        {
            get
            {
                var source = this.DataSource as ViewModelBindingSource;
                if (source == null)
                    return null;

                // The business entity type is preferred; otherwise the item type comes from the
                // inner source's data source and member.
                return source.BusinessEntityType ?? ListBindingHelper.GetListItemType(source.DataSource, source.DataMember);
            }
        }

        [Localizable(true)]
        [DefaultValue(null)]
        [Description("Anzeigename der BindingSource (optional)")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Fallback order: DisplayName property, then a DisplayNameAttribute on the item type, then
        /// the type's localized display name for the current UI culture. Returns null when there is
        /// no item type.
        /// </summary>
        public string GetDataSourceDisplayName()
        {
            if (!DisplayName.IsNullOrEmpty())
                return DisplayName;

            Type listItemType = ((IBindingSource)this).ListItemType;
            if (listItemType == null)
                return null;

            string name = GetDisplayName(listItemType);
            if (!name.IsNullOrEmpty())
                return name;

            return listItemType.GetDisplayName(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Only the first accessor is resolved. For example, ["Customer", "Name"] looks up
        /// "Customer" on the item type. A property marked Browsable(false) yields null.
        /// </summary>
        public string GetFieldDisplayName(string[] fieldAccessors)
        {
            if (fieldAccessors == null || fieldAccessors.Length < 1)
                return null;

            Type listItemType = ((IBindingSource)this).ListItemType;
            if (listItemType == null)
                return null;

            PropertyInfo property = listItemType.GetProperty(fieldAccessors[0]);
            if (property == null)
                return null;

            if (property.GetCustomAttributes(true).Any(attribute => attribute is BrowsableAttribute && ((BrowsableAttribute)attribute).Browsable == false))
                return null;

            string name = GetDisplayName(property);
            if (!name.IsNullOrEmpty())
                return name;

            return listItemType.GetDisplayName(fieldAccessors[0], CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// First DisplayNameAttribute found, inherited ones included; null when there is none.
        /// </summary>
        private static string GetDisplayName(ICustomAttributeProvider attributeProvider)
        {
            return attributeProvider.GetCustomAttributes<DisplayNameAttribute>(true).Select(attribute => attribute.DisplayName).FirstOrDefault();
        }

        object IBindingSource.DataSource => DataSource;

        string IBindingSource.DataMember => DataMember;

        IList IBindingSource.List => List;
    }
}
