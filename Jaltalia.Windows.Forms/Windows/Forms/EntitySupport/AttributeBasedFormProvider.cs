/*
 * Keeps static registries that map an entity type and a layout to form types. They are filled from
 * FormAttribute registrations on the IJaltaliaForm implementations that the inspector reports to
 * each provider instance. InspectTypes passes the types to InspectAssembly, which calls
 * RegisterForm once per attribute and puts each form type in the edit registry, the search
 * registry, or both. GetSearchForm picks a form type through GetBestMatch, reuses a cached hidden
 * instance when one exists, and otherwise creates a new one, caching it only when it is marked
 * KeepAlive. On the edit side this class only answers HasEditForm and fills in the form type in
 * LocateEditForm.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Internal;
using Jaltalia.Windows.Forms.EntitySupport.Internal;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    /// <summary>
    /// Finds search and edit forms from FormAttribute registrations collected as IJaltaliaForm
    /// implementations are inspected.
    /// </summary>
    public class AttributeBasedFormProvider : IFormProvider, IInterfaceImplementationInspectionListener
    {
        /// <summary>
        /// This is static, so registrations made through any instance are shared by all of them.
        /// </summary>
        private static readonly FormDictionary searchFormTypes = new FormDictionary();
        /// <summary>
        /// The key pairs the entity type handle with the form type handle, so one form type used
        /// for two entity types gives two separate cached instances.
        /// </summary>
        private static readonly SelfCleaningCache<Tuple<RuntimeTypeHandle, RuntimeTypeHandle>, CachedSearchFormEntry> cachedSearchForms;

        static AttributeBasedFormProvider()
        {
            // The first argument is one hour expressed in seconds, which is 3600.
            cachedSearchForms = new((int)TimeSpan.FromHours(1).TotalSeconds, 1);
            EditFormTypes = new FormDictionary();
        }

        /// <summary>
        /// The registries are filled only through InspectTypes, and this registration is what
        /// connects the instance to the inspector.
        /// </summary>
        public AttributeBasedFormProvider()
        {
            InterfaceImplementationInspector<IJaltaliaForm>.Instance.RegisterListener(this);
        }

        internal static FormDictionary EditFormTypes { get; }

        internal static IList<Type> GetEditFormTypes(Type entityType, string layout) => EditFormTypes.GetFormTypes(entityType, layout);

        public static void ClearFormCache() => cachedSearchForms.Clear();

        /// <summary>
        /// A null list gives null, and an empty list also gives null through FirstOrDefault.
        /// </summary>
        protected virtual Type GetBestMatch(Type entityType, string layout, IList<Type> matchingForms)
        {
            if (matchingForms is null) return null;

            // In the first instance take only the first found match
            return matchingForms.FirstOrDefault();
        }

        public virtual IJaltaliaEditForm GetEditForm(string entityTypeName, string layout) => null;

        public IJaltaliaForm GetSearchForm(Type entityType, string layout)
        {
            if (entityType is null) throw new ArgumentNullException(nameof(entityType));

            // A null result means no candidate was chosen, so the method returns null before any
            // cache lookup or form creation.
            Type formType = GetBestFormType(entityType, layout, searchFormTypes);
            if (formType is null) return null;

            var entityAndFormType = Tuple.Create(entityType.TypeHandle, formType.TypeHandle);
            // A cached form is reused only while it is hidden, so a visible one that is still in
            // use leads to a new instance.
            if (TryGetCachedSearchForm(entityAndFormType, out IJaltaliaSearchFormInternal result))
                return result;

            try
            {
                result = FormManager.CreateForm<IJaltaliaSearchFormInternal>(formType);
                // IsCached takes the result of TryAdd. If an entry for the same key already
                // exists, this new form is still returned but is marked as not cached.
                if (CanCacheForm(formType))
                    result.IsCached = cachedSearchForms.TryAdd(entityAndFormType, new(result));

                return result;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // The error thrown by the form's constructor comes wrapped by reflection and is
                // rethrown through WrapWithInnerException.
                throw ex.WrapWithInnerException();
            }
        }

        private static bool TryGetCachedSearchForm(Tuple<RuntimeTypeHandle, RuntimeTypeHandle> entityAndFormType, [MaybeNullWhen(false), NotNullWhen(true)] out IJaltaliaSearchFormInternal result)
        {
            if (cachedSearchForms.TryGetValue(entityAndFormType, out var entry)
                && (!entry.Form.Visible && CanCacheForm(Type.GetTypeFromHandle(entityAndFormType.Item2))))
            {
                result = entry.Form;
                return true;
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Because inherit is true here, a KeepAlive attribute on a base form class counts, whereas
        /// registration reads only the type's own attributes.
        /// </summary>
        private static bool CanCacheForm(Type formType)
            => formType.GetCustomAttributes<FormAttribute>(true).Any(attribute => attribute.Options.HasFlag(FormOptions.KeepAlive));

        public bool HasEditForm(Type entityType) => EditFormTypes.HasForm(entityType);

        public virtual bool HasEditForm(string entityTypeName)
        {
            // Names without a dot are rejected before reflection. With false as its second
            // argument, Type.GetType returns null instead of throwing when the type is not found.
            if (entityTypeName is null || !entityTypeName.Contains('.', StringComparison.Ordinal)) return false;

            // Assumption: entityTypeName is fully qualified
            var entityType = Type.GetType(entityTypeName, false);
            return entityType is not null && HasEditForm(entityType);
        }

        public bool HasSearchForm(Type entityType) => searchFormTypes.HasForm(entityType);

        /// <summary>
        /// Only RequiredFormType is set, and the method always returns false. A null parameter does
        /// nothing.
        /// </summary>
        public virtual bool LocateEditForm(FormLocateParameter parameter, bool showModal)
        {
            if (parameter is not null)
                parameter.RequiredFormType = GetBestFormType(parameter.EntityType, parameter.Layout, EditFormTypes);
            return false;
        }

        void IInterfaceImplementationInspectionListener.InspectTypes(IEnumerable<Type> types) => InspectAssembly(types);

        private static void InspectAssembly(IEnumerable<Type> types)
        {
            if (types is null) return;

            // A form type is kept only if it is not abstract and has a public parameterless
            // constructor.
            var concreteTypes = types.Where(type => !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) is not null);  // Because CreateForm uses default constructor.
            foreach (var formType in concreteTypes)
            {
                // With inherit false, a derived form registers only under its own attributes.
                var attributes = formType.GetCustomAttributes<FormAttribute>(inherit: false);
                if (attributes.Any())
                {
                    // A type that implements both interfaces is registered in both registries.
                    if (typeof(IJaltaliaEditForm).IsAssignableFrom(formType))
                        RegisterForm(formType, attributes, EditFormTypes);

                    if (typeof(IJaltaliaSearchFormInternal).IsAssignableFrom(formType))
                        RegisterForm(formType, attributes, searchFormTypes);
                }
            }
        }

        private static void RegisterForm(Type formType, IEnumerable<FormAttribute> attributes, FormDictionary registeredTypes)
        {
            foreach (var attribute in attributes)
            {
                var layoutDictionary = registeredTypes.GetOrAdd(attribute.ObjectType.TypeHandle, _ => new LayoutDictionary());
                // A null Layout is stored under the empty string, and the Contains check keeps a
                // form from being listed twice for the same entity and layout.
                var handleList = layoutDictionary.GetOrAdd(attribute.Layout ?? "", _ => new List<RuntimeTypeHandle>());
                if (!handleList.Contains(formType.TypeHandle))
                    handleList.Add(formType.TypeHandle);
            }
        }

        private Type GetBestFormType(Type entityType, string layout, FormDictionary registeredTypes)
            => GetBestMatch(entityType, layout, registeredTypes.GetFormTypes(entityType, layout));
    }
}
