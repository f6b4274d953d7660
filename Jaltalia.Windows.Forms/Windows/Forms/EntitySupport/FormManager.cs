using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jaltalia;
using Jaltalia.Annotations;
using JetBrains.Annotations;
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using Jaltalia.Gui;
using Jaltalia.Internal;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Reflection;
using Jaltalia.Windows.Forms.Runtime.InteropServices.Internal;
using NativeMethods = Jaltalia.Windows.Forms.Runtime.InteropServices.Internal.NativeMethods;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// statische Hilfsklasse, die das Laden des richtigen Formulars zu einem Objekt oder Objekttyp kapselt
    /// </summary>
    public static class FormManager
    {
        #region - Public and internal Members -

        /// <summary>
        /// Set only by Initialize and reset by Cleanup; the Provider property throws while it is
        /// null, while the Has* queries and AdjustViewModelContext read it directly and fall back
        /// to false or to the unchanged entity.
        /// </summary>
        private static IFormProvider provider;

        /// <summary>
        /// Optional hook run on every form built through CreateForm; it may stay null, in which
        /// case no extra initialisation happens.
        /// </summary>
        private static Action<IJaltaliaForm> initializeForm;

        public const string PartialKey = "PartialKey";

        /// <summary>
        /// Gibt den <see cref="IFormProvider"/> zurück.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Die Methode <see cref="Initialize"/> wurde im laufenden Lebenszyklus der Anwendung noch nicht aufgerufen.
        /// </exception>
        internal static IFormProvider Provider
        {
            get
            {
                // Fails fast with a message naming the Initialize call instead of letting a null
                // provider surface later as a NullReferenceException.
                if (provider == null)
                {
                    throw new InvalidOperationException(JaltaliaErrors.MethodNotCalled.FormatWith(nameof(FormManager) + "." + nameof(Initialize)));
                }
                return provider;
            }
        }

        /// <summary>
        /// Ruft ab, ob der FormManager bereits initialisiert wurde.
        /// </summary>
        public static bool IsInitialized
        {
            get { return provider != null; }
        }

        /// <summary>
        /// Ruft ab oder legt fest, ob Tooltips zu allen Element in Edit-Forms für Entitäts-Felder und nicht nur für die Primärschlüssel
        /// angezeigt werden.
        /// </summary>
        public static bool ExtendTooltips { get; set; }

        /// <summary>
        /// Ruft ab oder legt fest, ob der gesamte Text der Eingabesteuerelement erhalten selektiert wird, wenn diese fokussiert werden.
        /// </summary>
        public static bool SelectAllOnFocus { get; set; }

        /// <summary>
        /// Ruft ab oder legt fest, ob verkettete UI-Komponante die Automatische Suche unterdrücken sollen.
        /// </summary>
        public static bool SuppressAutoSearch { get; set; }

        #endregion

        #region - Initialisierung/Konfiguration -

        /// <summary>
        /// Konfiguriert den FormManager für die Verwendung
        /// </summary>
        /// <param name="formProvider">der zu verwendende Formular-Provider (normalerweise ein <see cref="AttributeBasedFormProvider"/>, aber ggf. auch etwas selbst Definiertes)</param>
        /// <param name="formInitializer">
        /// Procedure zum Durchführen zusätzlicher Formular-Initialisierungen, die für alle erzeugten Formulare aufgerufen wird
        /// </param>
        public static void Initialize(IFormProvider formProvider, Action<IJaltaliaForm> formInitializer = null)
        {
            // A null provider is rejected here, so after Initialize returns the Provider property
            // never throws.
            provider = formProvider ?? throw new ArgumentNullException(nameof(formProvider));
            // Null is allowed and simply switches the extra form initialisation off.
            initializeForm = formInitializer;
        }

        /// <summary>
        /// Returns the manager to its uninitialised state; after this, Provider throws again until
        /// Initialize is called.
        /// </summary>
        public static void Cleanup()
        {
            provider = null;
            initializeForm = null;
        }

        #endregion

        #region - Während-Bearbeitungs-Kontext der Entität anpassen -
        /// <summary>
        /// Passt den Entität an den Masterkontext an. Hat immer einen effekt, wenn bereits ein Masterformular besteht (egal, ob modal oder nicht), in
        /// dem ein Datenkontext geöffnet ist.
        /// In diesem Fall wird die Entität aus dem Datenkontext des Masterformulars geladen.
        /// </summary>
        /// <param name="viewModel">das aktuelle Datenkontext der View, die den Kontext öffnen will</param>
        /// <param name="entity">die zu öffnender bzw. zu kopierende Entität</param>
        /// <returns>
        /// Die aus dem Masterkontext geladene Entität, falls ein Masterkontext und die Entität darin existiert, ansonsten
        /// die ursprüngliche Entität</returns>
        [MayReturnEntityNotAssociatedWithTheCurrentDataContext]
        internal static IBusinessEntity AdjustViewModelContext(ViewModelBase viewModel, IBusinessEntity entity)
        {
            // Without a provider nothing can be located, so the entity is handed back unchanged
            // instead of throwing.
            if (entity == null || viewModel == null || provider == null)
            {
                return entity;
            }

            using (var parameter = new FormLocateParameter(provider, (IGuiEditable)entity, string.Empty))
            {
                // Returns the entity unchanged when no matching edit form is open.
                if (!parameter.LocateEditForm(false)) return entity;
                // Cleared at once so that disposing the parameter leaves the located form open on
                // every early return below.
                parameter.MustCloseLocatedForm = false;
                ViewModelBase mainViewModel = parameter.LocatedEditForm.MainViewModel;
                // The view model that asks is the one of the found form itself, so the entity
                // already belongs to its context.
                if (ReferenceEquals(mainViewModel, viewModel))
                    return entity;

                DataContextBase dataContextBase = mainViewModel.DataContextBase;
                // The entity is only moved into the master context when that context can be
                // written and the asking view model is not locked to read-only; otherwise the
                // caller keeps its own entity.
                if (!dataContextBase.IsReadOnly && !viewModel.IsAlwaysReadOnly)
                {
                    entity = dataContextBase.Get(entity);
                    viewModel.SetDataContext(dataContextBase.AsWritable, true);
                    // Set only once the context has been taken over, so the located form is closed
                    // on dispose only in that case.
                    parameter.MustCloseLocatedForm = true;
                }
                return entity;
            }
        }

        /// <summary>
        /// Creates the form through its parameterless constructor and then runs the global
        /// initialiser on it.
        /// </summary>
        internal static TJaltaliaForm CreateForm<TJaltaliaForm>(Type formType) where TJaltaliaForm : IJaltaliaForm
        {
            TJaltaliaForm result;
            try
            {
                result = (TJaltaliaForm)Activator.CreateInstance(formType);
            }
            catch (TargetInvocationException ex)
            {
                // Activator wraps constructor exceptions in TargetInvocationException; unwrapping
                // them shows the real cause from the form's constructor.
                throw ex.WrapWithInnerException();
            }

            // Runs only after construction succeeded, so the hook always receives a fully built
            // form.
            initializeForm?.Invoke(result);
            return result;
        }
        #endregion
        #region - Form-Verfügbarkeit und -Lokalisierung

        /// <summary>
        /// Prüft, ob zu dem Entitätstyp ein Suchformular existiert.
        /// </summary>
        /// <param name="entityType">der Entitätstyp</param>
        /// <returns>true (Suchformular existiert), ansonsten false.</returns>
        public static bool HasSearchForm([NotNull] Type entityType)
        {
            // Returns false rather than throwing when the manager has not been initialised.
            return provider?.HasSearchForm(entityType) ?? false;
        }

        /// <summary>
        /// Prüft, ob zu dem Entitätstyp ein Editierformular existiert.
        /// </summary>
        /// <param name="entityType">der Entitätstyp</param>
        /// <returns>true (Editierformular existiert), ansonsten false.</returns>
        public static bool HasEditForm([NotNull] Type entityType)
        {
            return provider?.HasEditForm(entityType) ?? false;
        }

        /// <summary>
        /// Overload taking a type name; like the others it returns false while uninitialised.
        /// </summary>
        public static bool HasEditForm(string entityTypeName)
        {
            return provider?.HasEditForm(entityTypeName) ?? false;
        }

        /// <summary>
        /// Prüft, ob zu dem Entitätstyp ein geöffnetes Editierformular existiert.
        /// </summary>
        /// <param name="entityType">der Entitätstyp.</param>
        /// <param name="entityKey">der Schlüssel der Entität.</param>
        /// <param name="layout">das Layout des Formulars.</param>
        /// <returns>true (ein Editformular existiert für die Entität), ansonsten false.</returns>
        public static bool HasOpenEditForm([NotNull] Type entityType, [NotNull] EntityKey entityKey,
            string layout)
        {
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));
            // Unknown and Any are not concrete keys, so they are rejected the same way as null.
            if (entityKey == null || entityKey == EntityKey.Unknown || entityKey == EntityKey.Any)
                throw new ArgumentNullException(nameof(entityKey));
            using (var parameter = new FormLocateParameter(Provider, entityType, entityKey, layout))
            {
                // HasOpenEditForm darf kein gefundenes Formular schließen:
                bool result = parameter.LocateEditForm(false) && !parameter.MustCloseLocatedForm;
                // Cleared before dispose so that a query alone never closes a form it found.
                parameter.MustCloseLocatedForm = false;
                return result;
            }
        }

        #endregion Form-Verfügbarkeit und -Lokalisierung

        #region - Public Methods: Edit -

        /// <summary>
        /// Öffnet die Entität in dem für sie registrierten Formular. Die Entität wird aus dem lesenden Datenkontext geladen.
        /// Öffnet die Entität immer nicht-modal.
        /// </summary>
        /// <typeparam name="TEntity">der Entitätstyp</typeparam>
        /// <param name="keyParts">die Schlüsselteile des gesuchten Objekts</param>
        /// <returns>das erzeigte (oder wiederverwendete) Formular</returns>
        public static IJaltaliaEditForm Edit<TEntity>(params object[] keyParts) where TEntity : class, IAggregateRoot
        {
            // The entity is loaded from the read-only context, and the form is always opened
            // non-modal.
            IBusinessEntity businessEntity = DataContext.ReadOnly.Get<TEntity>(keyParts);

            return Edit((IGuiEditable)businessEntity);
        }

        /// <summary>
        /// Öffnet ein GuiEditable-Objekt im für diesen registrierten Formular.<br/>
        /// Öffnet die Entität immer nicht-modal.
        /// </summary>
        /// <param name="entity">das zu öffnende Objekt</param>
        /// <returns>das Formular, in dem das Objekt angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(IGuiEditable entity)
        {
            return Edit(entity, string.Empty, false, false);
        }

        /// <summary>
        /// Öffnet ein Objekt über Typ und Schlüssel. Soll eine Entität geöffnet werden, wird sie über den lesenden Datenkontext geladen.
        /// </summary>
        /// <param name="entityType">der Typ des zu öffnenden Objekts</param>
        /// <param name="entityKey">der Schlüssel des zu öffnenden Objekts</param>
        /// <param name="layout">Layout des Formulars</param>
        /// <param name="showModal">true (modale Anzeige) oder false (nichtmodale Anzeige)</param>
        /// <param name="isAlwaysReadOnly">legt fest, ob die Anwendung im Readonly-Modus ausgeführt werden soll</param>
        /// <param name="editParameters">Parameter für die Verwendung in der ViewModelBase</param>
        /// <param name="alwaysCreateNewForm">Soll unter allen Umständen eine neue Instanz des Editor-Formulars für <paramref name="entityType"/> angelegt werden, auch wenn bereits ein Formular für das angegebene Objekt geöffnet ist.</param>
        /// <returns>das Formular, in dem das Objekt angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(Type entityType, EntityKey entityKey, string layout, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters = null, bool alwaysCreateNewForm = false)
        {
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));
            // Without a concrete key there is no record to look up, so a blank form for creating a
            // new entity is opened instead.
            if (entityKey == null || entityKey == EntityKey.Unknown || entityKey == EntityKey.Any)
                return Edit(entityType, layout, showModal, isAlwaysReadOnly, editParameters);

            using (var parameter = new FormLocateParameter(Provider, entityType, entityKey, layout))
            {
                // An open form is reused only when one was found, a new form was not forced, and
                // the found form does not have to be replaced.
                if (parameter.LocateEditForm(showModal) && !alwaysCreateNewForm && !parameter.MustCloseLocatedForm)
                {
                    // Reuse ends here; creation below only happens when there is no usable open
                    // form.
                    return parameter.ActivateFoundForm(editParameters);
                }

                // Business entities are loaded from the read-only context; all other editable
                // objects are handed to the form by type name and key.
                if (typeof(IBusinessEntity).IsAssignableFrom(entityType))
                    return EditEntity(entityType, entityKey, showModal, isAlwaysReadOnly, editParameters, parameter);

                return EditGuiEditable(entityType, entityKey, showModal, isAlwaysReadOnly, editParameters, parameter);
            }
        }

        /// <summary>
        /// Starts the load on a thread-pool task so that it runs while the form is being built.
        /// </summary>
        private static IJaltaliaEditForm EditEntity(Type entityType, EntityKey entityKey, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters, FormLocateParameter parameter)
        {
            // Entität laden und anzeigen
            Task<IBusinessEntity> entityLoader = Task.Run(() =>
            {
                return DataContext.ReadOnly.Get(entityType, entityKey);
            });

            // The form is created on the calling (UI) thread while the task is still loading.
            IJaltaliaEditForm result = parameter.CreateAndInitializeForm(null, editParameters);
            // Result blocks until the load has finished, and any load exception comes out wrapped
            // in an AggregateException.
            result.Edit(entityType, (IGuiEditable)entityLoader.Result, showModal, isAlwaysReadOnly);
            return result;
        }

        private static IJaltaliaEditForm EditGuiEditable(Type entityType, EntityKey entityKey, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters, FormLocateParameter parameter)
        {
            IJaltaliaEditForm result = parameter.CreateAndInitializeForm(null, editParameters);
            result.Edit(entityType.GetAssemblyQualifiedNameLight(), entityKey, showModal, isAlwaysReadOnly);
            return result;
        }
        
        /// <summary>
        /// Öffnet ein GuiEditable-Objekt im dafür registrierten Formular.
        /// </summary>
        /// <param name="entity">das zu öffnende Objekt</param>
        /// <param name="layout">das Layout des Formulars, in dem das Objekt angezeigt werden soll</param>
        /// <param name="showModal">true (modale Anzeige) oder false (nichtmodale Anzeige)</param>
        /// <param name="dataContextMaster">das Hauptdatenkontext</param>
        /// <param name="takeDataContextOwnership">true, wenn das Datenkontext von <paramref name="dataContextMaster"/> vom geöffneten Formular übernommen werden soll, ansonsten false</param>
        /// <param name="editParameters">Parameter für die Verwendung in der ViewModelBase, die dieses Editform verwendet</param>
        /// <param name="alwaysCreateNewForm">Soll unter allen Umständen eine neue Instanz des Editor-Formulars für den <see cref="EntityKey"/> von <paramref name="entity"/> angelegt werden, auch wenn bereits ein Formular für das angegebene Objekt geöffnet ist.</param>
        /// <returns>das Formular, in dem das Objekt angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(IGuiEditable entity, string layout, bool showModal, ViewModelBase dataContextMaster,
            bool takeDataContextOwnership, IDictionary<string, object> editParameters = null, bool alwaysCreateNewForm = false)
        {
            // Unlike the overload with isAlwaysReadOnly, this one passes the master view model
            // into both the reused and the new form.
            using (var parameter = new FormLocateParameter(Provider, entity, layout))
            {
                if (parameter.LocateEditForm(showModal) && !alwaysCreateNewForm && !parameter.MustCloseLocatedForm)
                {
                    return parameter.ActivateFoundForm(dataContextMaster, takeDataContextOwnership, editParameters);
                }

                IJaltaliaEditForm result = parameter.CreateAndInitializeForm(dataContextMaster, editParameters);
                // Ownership of the master's data context passes to the form only when
                // takeDataContextOwnership is true.
                result.Edit(entity, showModal, dataContextMaster, takeDataContextOwnership);
                return result;
            }
        }

        /// <summary>
        /// Öffnet ein GuiEditable-Objekt im dafür registrierten Formular.
        /// </summary>
        /// <param name="entity">das zu öffnende Objekt</param>
        /// <param name="layout">das Layout des Formulars, in dem das Objekt angezeigt werden soll</param>
        /// <param name="showModal">true (modale Anzeige) oder false (nichtmodale Anzeige)</param>
        /// <param name="isAlwaysReadOnly">legt fest, ob die Anwendung im Readonly-Modus ausgeführt werden soll</param>
        /// <param name="editParameters">Parameter für die Verwendung in der ViewModelBase, die dieses Editform verwendet</param>
        /// <param name="alwaysCreateNewForm">Soll unter allen Umständen eine neue Instanz des Editor-Formulars für den <see cref="EntityKey"/> von <paramref name="entity"/> angelegt werden, auch wenn bereits ein Formular für das angegebene Objekt geöffnet ist.</param>
        /// <returns>das Formular, in dem das Objekt angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(IGuiEditable entity, string layout, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters = null, bool alwaysCreateNewForm = false)
        {
            using (var parameter = new FormLocateParameter(Provider, entity, layout))
            {
                if (parameter.LocateEditForm(showModal) && !alwaysCreateNewForm && !parameter.MustCloseLocatedForm)
                {
                    return parameter.ActivateFoundForm(editParameters);
                }

                IJaltaliaEditForm result = parameter.CreateAndInitializeForm(null, editParameters);
                // EntityType comes from the parameter, which took it from the entity, so callers
                // need not pass it.
                result.Edit(parameter.EntityType, entity, showModal, isAlwaysReadOnly);
                return result;
            }
        }

        /// <summary>
        /// Erzeugt ein "leeres" Detailform für die Erstellung einer neuen Entität.
        /// </summary>
        /// <param name="entityType">der Entitätstyp</param>
        /// <param name="layout">das Layout des Formulars</param>
        /// <param name="showModal">true (modale Anzeige) oder false (nichtmodale Anzeige)</param>
        /// <param name="isAlwaysReadOnly">legt fest, ob die Anwendung im Readonly-Modus ausgeführt werden soll</param>
        /// <param name="editParameters">Bearbeitungsparameter/DatenkontextFilter</param>
        /// <param name="alwaysCreateNewForm">Soll unter allen Umständen eine neue Instanz des Editor-Formulars für <paramref name="entityType"/> angelegt werden, auch wenn bereits ein Formular für das angegebene Objekt geöffnet ist.</param>
        /// <returns>das erzeugte Editform, in dem die neue Instanz von <paramref name="entityType"/>s angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(Type entityType, string layout, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters = null, bool alwaysCreateNewForm = false)
        {
            using (var parameter = new FormLocateParameter(Provider, entityType, layout))
            {
                if (parameter.LocateEditForm(showModal) && !alwaysCreateNewForm && !parameter.MustCloseLocatedForm)
                {
                    return parameter.ActivateFoundForm(editParameters);
                }

                IJaltaliaEditForm result = parameter.CreateAndInitializeForm(null, editParameters);
                // A null entity makes the form start a new, empty record.
                result.Edit(entityType, null, showModal, isAlwaysReadOnly);
                return result;
            }
        }

        /// <summary>
        /// Erzeugt ein "leeres" Detailform für die Erstellung eines neuen Typs vom Typ <paramref name="entityType"/>.
        /// </summary>
        /// <param name="entityType">der Entitätstyp</param>
        /// <param name="layout">das Layout des Formulars</param>
        /// <param name="showModal">true (modale Anzeige) oder false (nichtmodale Anzeige)</param>
        /// <param name="dataContextMaster">das Hauptdatenkontext</param>
        /// <param name="takeDataContextOwnership">true, wenn das Datenkontext von <paramref name="dataContextMaster"/> vom geöffneten Formular übernommen werden soll, ansonsten false</param>
        /// <param name="editParameters">Bearbeitungsparameter/DatenkontextFilter</param>
        /// <param name="alwaysCreateNewForm">Soll unter allen Umständen eine neue Instanz des Editor-Formulars für <paramref name="entityType"/> angelegt werden, auch wenn bereits ein Formular für das angegebene Objekt geöffnet ist.</param>
        /// <returns>das erzeugte Editform, in dem die neue Instanz von <paramref name="entityType"/>s angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(Type entityType, string layout, bool showModal, ViewModelBase dataContextMaster,
            bool takeDataContextOwnership, IDictionary<string, object> editParameters = null, bool alwaysCreateNewForm = false)
        {
            using (var parameter = new FormLocateParameter(Provider, entityType, layout))
            {
                if (parameter.LocateEditForm(showModal) && !alwaysCreateNewForm && !parameter.MustCloseLocatedForm)
                {
                    return parameter.ActivateFoundForm(dataContextMaster, takeDataContextOwnership, editParameters);
                }

                IJaltaliaEditForm result = parameter.CreateAndInitializeForm(dataContextMaster, editParameters);
                // A null entity makes the form start a new, empty record inside the master
                // context.
                result.Edit(null, showModal, dataContextMaster, takeDataContextOwnership);
                return result;
            }
        }

        /// <summary>
        /// Öffnet ein Objekt über Typname und Schlüssel.
        /// </summary>
        /// <param name="entityTypeName">der Name des Typs des zu öffnenden Objekts (<b>mit</b> all seinen Klammern)</param>
        /// <param name="entityKey">der Schlüssel des zu öffnenden Objekts</param>
        /// <param name="layout">das Layout des Formulars</param>
        /// <param name="showModal">true (modale Anzeige) oder false (nichtmodale Anzeige)</param>
        /// <param name="isAlwaysReadOnly">legt fest, ob die Anwendung im Readonly-Modus ausgeführt werden soll</param>
        /// <param name="editParameters">Bearbeitungsparameter/DatenkontextFilter</param>
        /// <returns>das Formular, in dem das Objekt angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(string entityTypeName, EntityKey entityKey, string layout, bool showModal, bool isAlwaysReadOnly, IDictionary<string, object> editParameters = null)
        {
            // Both null and empty are rejected, and both are reported as ArgumentNullException.
            if (entityTypeName.IsNullOrEmpty()) throw new ArgumentNullException(nameof(entityTypeName));

            // If the name resolves to a loaded type, the typed overload handles it, including
            // reuse of open forms; only names that do not resolve go on to the provider by name.
            var repositoryType = Type.GetType(entityTypeName, false);
            if (repositoryType != null) return Edit(repositoryType, entityKey, layout, showModal, isAlwaysReadOnly, editParameters);

            // This path neither looks for nor reuses open forms; a new form is fetched from the
            // provider each time.
            using (WaitCursorOperation.Create())
            {
                IJaltaliaEditForm form = Provider.GetEditForm(entityTypeName, layout);
                // A missing registration is an error here, not a silent no-op.
                if (form == null) throw new InvalidOperationException(FormErrors.NoRegisteredEditForm.FormatWith(entityTypeName, layout));

                form.FormLayout = layout;
                form.Initialize(null, editParameters);
                form.Edit(entityTypeName, entityKey, showModal, isAlwaysReadOnly);
                return form;
            }
        }

        /// <summary>
        /// Öffnet die Entität aus den <see cref="EditEntityEventArgs"/> im für den Typ registrierten Formular.
        /// </summary>
        /// <param name="args">die Eventdaten</param>
        /// <returns>das Formular, in dem das Objekt angezeigt wird</returns>
        public static IJaltaliaEditForm Edit(EditEntityEventArgs args)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            // A null entity means "create new", so the type-based overload opens an empty form.
            return args.Entity == null
                ? Edit(args.EntityType, args.Layout, args.ShowModal, args.IsAlwaysReadOnly, args.EditParameters)
                : Edit(args.Entity, args.Layout, args.ShowModal, args.IsAlwaysReadOnly, args.EditParameters);
        }
        #endregion

        #region - Public Methods: Search -
        /// <summary>
        /// Öffnet das Such-Formular für das angegebene <paramref name="entityType"/> und gibt die resultierende Treffermenge zurück.
        /// </summary>
        /// <param name="entityType">Entitätstyp für den das Suchformular geöffnet werden soll</param>
        /// <param name="layout">das Layout des Such-Formulars</param>
        /// <param name="parameters">Suchparameter (können null sein)</param>
        /// <returns>Objektmenge</returns>
        internal static object Search([NotNull] Type entityType, [CanBeNull] string layout, IDictionary<string, object> parameters)
        {
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));

            // Forms that do not implement the internal search interface are treated as not
            // registered.
            IJaltaliaSearchFormInternal form = Provider.GetSearchForm(entityType, layout) as IJaltaliaSearchFormInternal;
            if (form == null) throw new InvalidOperationException(FormErrors.NoRegisteredSearchForm.FormatWith(entityType, layout));

            try
            {
                form.FormLayout = layout;

                return form.ExecuteSearch(entityType, parameters);
            }
            finally
            {
                // Modal, uncached search forms are disposed even when the search throws; cached or
                // non-modal forms stay alive for reuse.
                if (form.IsModal && !form.IsCached) form.Dispose();
            }
        }

        /// <summary>
        /// Öffnet das Such-Formular für den angegebenen generischen <typeparamref name="TEntity"/> und gibt die resultierende Treffermenge zurück.
        /// </summary>
        /// <typeparam name="TEntity">Entitätstyp für den das Suchformular geöffnet werden soll</typeparam>
        /// <param name="layout">Layoutzustand des Such-Formulars</param>
        /// <param name="parameters">Such-Parameter</param>
        /// <returns>die Treffermenge</returns>
        public static TEntity Search<TEntity>(string layout, IDictionary<string, object> parameters) where TEntity : class
        {
            // The cast throws if the result set does not have type TEntity.
            return (TEntity)Search(typeof(TEntity), layout, parameters);
        }
        #endregion

        #region - Misc -

        /// <summary>
        /// Thin wrapper so callers can read the key state without calling the native methods
        /// directly.
        /// </summary>
        public static bool IsKeyPressed(Keys key)
        {
            return NativeMethods.IsKeyPressed(key);
        }

        /// <summary>
        /// Hidden from IntelliSense; it passes straight through to the native helper's override of
        /// the next key-press query.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Keys? NextIsKeyPressedKey
        {
            get { return NativeMethods.NextIsKeyPressedKey; }
            set { NativeMethods.NextIsKeyPressedKey = value; }
        }
        #endregion
    }
}
