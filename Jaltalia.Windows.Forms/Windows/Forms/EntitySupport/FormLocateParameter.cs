using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.EntitySupport.Internal;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Represents an object that should be located or created by a given <see cref="IFormProvider"/>.
    /// </summary>
    /// <remarks>
    /// Instances of this class are created by a call to one of its constructors and are usually not created explicitly.
    /// <para>
    /// This instance is created by a call to one of the corresponding <see langword="FormManager"/> methods.
    /// The properties of this instance are set to values according to the parameters of this method and the user interface.
    /// This instance is then passed to the registered <see cref="IFormProvider"/>, which either locates an edit form that matches the describing
    /// properties of this instnace or creates a new form.
    /// </para>
    /// </remarks>
    public sealed class FormLocateParameter : IDisposable
    {
        /// <summary>
        /// Shared across all instances and guarded by locking the list itself; registration order
        /// decides which interceptor wins.
        /// </summary>
        static readonly List<(Type entityType, Func<FormLocateParameter, Type?> getFormType)> interceptors
            = new List<(Type entityType, Func<FormLocateParameter, Type?> getFormType)>();

        /// <summary>
        /// Registers an interceptor, which is used to provide a specific type of form instead of
        /// resolving edit forms by <see cref="FormManager"/> means.
        /// </summary>
        /// <param name="entityType">The type of the entity for which an edit form should be created.</param>
        /// <param name="getFormType">The interceptor that is called prior to form resolution. The interceptor can provide a specific form type instead of resolving edit forms by <see cref="FormManager"/> means.</param>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> or <paramref name="getFormType"/> was <see langword="null"/>.</exception>
        public static void RegisterInterceptor(Type entityType, Func<FormLocateParameter, Type?> getFormType)
        {
            lock (interceptors) {
                // Both arguments are checked before the tuple is added, so a null never enters the
                // list.
                interceptors.Add((entityType ?? throw new ArgumentNullException(nameof(entityType)), getFormType ?? throw new ArgumentNullException(nameof(getFormType))));
            }
        }

        readonly IFormProvider formProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormLocateParameter"/> class when a new form should be created or located.
        /// </summary>
        /// <param name="formProvider">The <see cref="IFormProvider"/> that should be applied in order to retrieve the appropriate form.</param>
        /// <param name="entityType">The type of the entity.</param>
        /// <param name="entityKey">The key of the entity.</param>
        /// <param name="layout">The name of the layout that the edit form should initially display.</param>
        /// <exception cref="ArgumentNullException"><paramref name="formProvider"/> or <paramref name="entityType"/> was <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">The form provider was not initialized properly.</exception>
        /// <remarks>
        /// The properties of this instance are set according to the given parameters and the user interface.
        /// This instance is then passed to the <see cref="IFormProvider"/> that the form manager currently
        /// uses in order to find an edit form or create a new one.
        /// <para>
        /// If a editing form already exists, and its layout does not match the specified <paramref name="layout"/>, the form is shown with the specified layout.
        /// </para>
        /// </remarks>
        public FormLocateParameter(IFormProvider formProvider, Type entityType, EntityKey entityKey, string? layout)
        : this(formProvider, entityType, layout)
        {
            // An empty key is rejected like null, so this constructor always carries a usable key.
            if (entityKey == null || entityKey.Length == 0) {
                throw new ArgumentNullException(nameof(entityKey));
            }

            EntityKey = entityKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FormLocateParameter"/> class when a new entity should be created.
        /// </summary>
        /// <param name="formProvider">The <see cref="IFormProvider"/> that should be applied in order to retrieve the appropriate form.</param>
        /// <param name="entityType">The type of the entity.</param>
        /// <param name="layout">The name of the layout that the edit form should initially display.</param>
        /// <exception cref="ArgumentNullException"><paramref name="formProvider"/> or <paramref name="entityType"/> was <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">The form provider was not initialized properly.</exception>
        /// <remarks>
        /// The properties of this instance are set according to the given parameters and the user interface.
        /// This instance is then passed to the <see cref="IFormProvider"/> that the form manager currently
        /// uses in order to find an edit form or create a new one.
        /// <para>
        /// If a editing form already exists, and its layout does not match the specified <paramref name="layout"/>, the form is shown with the specified layout.
        /// </para>
        /// </remarks>
        public FormLocateParameter(IFormProvider formProvider, Type entityType, string? layout)
        : this(formProvider, layout)
        => EntityType = entityType ?? throw new ArgumentNullException(nameof(entityType));

        /// <summary>
        /// Initializes a new instance of the <see cref="FormLocateParameter"/> class when an existing entity should be shown with an edit form.
        /// </summary>
        /// <param name="formProvider">The <see cref="IFormProvider"/> that should be applied in order to retrieve the appropriate form.</param>
        /// <param name="entity">The entity to be shown with the edit form.</param>
        /// <param name="layout">The name of the layout that the edit form should initially display.</param>
        /// <exception cref="ArgumentNullException"><paramref name="formProvider"/> or <paramref name="entity"/> was <see langword="null"/>.</exception>
        /// <exception cref="InvalidOperationException">The form provider was not initialized properly.</exception>
        /// <remarks>
        /// The properties of this instance are set according to the given parameters and the user interface.
        /// This instance is then passed to the <see cref="IFormProvider"/> that the form manager currently
        /// uses in order to find an edit form or create a new one.
        /// </remarks>
        public FormLocateParameter(IFormProvider formProvider, IGuiEditable entity, string layout)
        : this(formProvider, layout)
        {
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
            EntityType = entity.GetType();
            // Entities that are not keyed leave EntityKey null; matching then falls back to
            // reference equality.
            EntityKey = (entity as IKeyedItem<EntityKey>)?.Key;
        }

        FormLocateParameter(IFormProvider formProvider, string? layout)
        {
            // A null provider means FormManager.Initialize was never called, hence
            // InvalidOperationException rather than ArgumentNullException.
            this.formProvider = formProvider ?? throw new InvalidOperationException(JaltaliaErrors.MethodNotCalled.FormatWith("FormManager.Initialize"));
            Layout = layout;
        }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        /// <value>The type of the entity.</value>
        public Type EntityType { get; }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        /// <value>The entity.</value>
        public IGuiEditable? Entity { get; }

        /// <summary>
        /// Gets the key of the entity.
        /// </summary>
        /// <value>The key of the entity.</value>
        public EntityKey EntityKey { get; }

        /// <summary>
        /// Gets the name of the layout that the edit form should initially display.
        /// </summary>
        /// <value>The name of the layout that the edit form should initially display.</value>
        public string? Layout { get; }

        /// <summary>
        /// Gets or sets the edit form that was located by the <see cref="IFormProvider"/>.
        /// </summary>
        /// <value>The edit form that was located by the <see cref="IFormProvider"/>.</value>
        public IJaltaliaEditForm? LocatedEditForm { get; set; }

        /// <summary>
        /// Gets or sets the type that the edit form must be an instance of.
        /// </summary>
        /// <value>The type that the edit form must be an instance of.</value>
        /// <remarks>
        /// The required type can be set on an interceptor delegat, that is registered via <see cref="RegisterInterceptor"/> method.
        /// </remarks>
        public Type? RequiredFormType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the located edit form must be closed immediately.
        /// </summary>
        /// <value><see langword="true"/> if the located edit form must be closed immediately; otherwise, <see langword="false"/>.</value>
        public bool MustCloseLocatedForm { get; set; }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Only a located form flagged to close is disposed; otherwise the caller keeps the
            // form it got.
            if (MustCloseLocatedForm) {
                var form = LocatedEditForm;
                LocatedEditForm = null;
                // Real forms are closed so their closing logic runs; other implementations are
                // only disposed.
                if (form is Form asForm) {
                    asForm.Close();
                } else {
                    form?.Dispose();
                }
            }
        }

        internal IJaltaliaEditForm ActivateFoundForm(IDictionary<string, object?> editParameters)
        {
            return ShowForm(SynchronizeParameters(editParameters));
        }

        internal IJaltaliaEditForm ActivateFoundForm(ViewModelBase? dataContextMaster, bool takeDataContextOwnership, IDictionary<string, object?> editParameters)
        {
            var result = SynchronizeParameters(editParameters);

            var entity = result.MainViewModel.mainBindingSource.DataSource as IGuiEditable;
            if (result is IJaltaliaEditFormInternal internalForm) {
                EditFormHelper.Edit(internalForm, entity, false, dataContextMaster, takeDataContextOwnership);
            }

            return ShowForm(result);
        }

        internal IJaltaliaEditForm CreateAndInitializeForm(ViewModelBase? dataContextMaster, IDictionary<string, object?> editParameters)
        {
            using (WaitCursorOperation.Create()) {
                // Interceptors run before resolution, so a form type they return replaces the
                // provider's lookup.
                TryExecuteInterceptors();

                IJaltaliaEditForm editForm = RequiredFormType == null ? formProvider.GetEditForm(EntityType.GetAssemblyQualifiedNameLight(), Layout) : FormManager.CreateForm<IJaltaliaEditForm>(RequiredFormType);
                if (editForm == null) {
                    throw new InvalidOperationException(FormErrors.NoRegisteredEditForm.FormatWith(EntityType, Layout));
                }

                editForm.FormLayout           = Layout;
                editForm.Initialize(dataContextMaster, editParameters);

                // When a located form is being replaced, the new one takes its position so it
                // appears in the same place.
                if (editForm is Form form && (MustCloseLocatedForm ? LocatedEditForm : null) is Form locatedForm) {
                    // adjust location
                    form.Location      = locatedForm.Location;
                    form.StartPosition = FormStartPosition.Manual;                    
                }

                return editForm;
            }
        }

        void TryExecuteInterceptors()
        {
            Func<FormLocateParameter, Type?>? interceptor = null;
            lock (interceptors) {
#pragma warning disable S3218 // Inner class members should not shadow outer class "static" or type members: non applicable for tuple deconstruction need additional closing brackets
                // The first registered interceptor whose entity type is assignable from EntityType
                // wins; later matches are ignored.
                foreach ((Type entityType, Func<FormLocateParameter, Type?> getFormType) in interceptors) {
                    if (entityType.IsAssignableFrom(EntityType)) {
                        interceptor = getFormType;
                        break;
                    }
                }
#pragma warning restore
            }

            if (interceptor != null) {
                // Called outside the lock so an interceptor may register others without blocking;
                // a null result keeps normal resolution.
                RequiredFormType = interceptor(this);
            }
        }

        internal bool LocateEditForm(bool showModal)
        {
            return formProvider.LocateEditForm(this, showModal);
        }

        internal bool Matches(IJaltaliaEditForm editForm)
        {
            // CAVE: do not check whether form.Visible is true; if the form is a main form,
            // it initially does not get visible.
            if (!(editForm is Form form) || form.Disposing || form.IsDisposed) {
                return false;
            }

            // Modal forms are never reused, so a second request opens a separate form.
            if (form.Modal) {
                return false;
            }

            // Forms marked ForceNew on any FormAttribute, inherited ones included, are never
            // matched.
            if (form.GetType().GetCustomAttributes<FormAttribute>(true).Any(attribute => attribute.Options.HasFlag(FormOptions.ForceNew))) {
                return false;
            }

            var viewModel = editForm.MainViewModel;
            if (viewModel == null) {
                return false;
            }

            ViewModelBindingSource bindingSource = viewModel.mainBindingSource;
            if (bindingSource == null) {
                return false;
            }

            // A form without an editable data source matches only a request for a new entity.
            if (!(bindingSource.DataSource is IGuiEditable dataSource)) {
                return EntityKey == null && Entity == null;
            }

            if (EntityKey == null && Entity == null) {
                // wanted to create a new entity
                return false;
            }

            if (!EntityType.IsAssignableFrom(dataSource.GetType())) {
                return false;
            }

            // Unkeyed data sources match only the very same entity instance.
            if (!(dataSource is IKeyedItem<EntityKey> keyedDs)) {
                return dataSource == Entity;
            }

            // Exact types must agree when an entity is given, so a derived type with the same key
            // does not match.
            if (Entity != null && Entity.GetType() != dataSource.GetType()) {
                return false;
            }

            // The explicit key wins; otherwise the entity must be keyed, as no key and no entity
            // already returned earlier.
            var entityKey = EntityKey ?? ((IKeyedItem<EntityKey>)Entity).Key;
            return keyedDs.Key == entityKey;
        }

        IJaltaliaEditForm SynchronizeParameters(IDictionary<string, object?> editParameters)
        {
            var result = LocatedEditForm;
            // A located form marked for closing must not be reused, so reaching here is an
            // internal error.
            if (result == null || MustCloseLocatedForm) {
                throw new InvalidOperationException(FormErrors.InternalError.FormatWith("FormProvider"));
            }

            result.EditParameters.SynchronizeWith(editParameters);
            result.FormLayout = Layout;

            return result;
        }

        static IJaltaliaEditForm ShowForm(IJaltaliaEditForm form)
        {
            if (form is Form asForm) {
                // A minimized form would stay hidden after Show and Activate, so it is restored
                // first.
                if (asForm.WindowState == FormWindowState.Minimized) {
                    asForm.WindowState = FormWindowState.Normal;
                }

                asForm.Show();
                asForm.BringToFront();
                asForm.Activate();
            }

            return form;
        }
    }
}
