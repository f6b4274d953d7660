/*
 * Maps entity types to their registered form types per layout name, with an empty layout name
 * meaning the unnamed layout. Lookups walk the entity type, then all its interfaces, then its base
 * classes in order. A named layout is searched across that whole chain before falling back to the
 * unnamed layout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Windows.Forms.EntitySupport.Internal
{
    internal sealed class FormDictionary : ConcurrentDictionary<RuntimeTypeHandle, LayoutDictionary>
    {
        private static readonly ICollection<RuntimeTypeHandle> emptyHandles = Array.Empty<RuntimeTypeHandle>();

        internal bool HasForm(Type entityType)
        {
            // A null type counts as having no form.
            if (entityType == null) return false;

            return GetTypes(entityType).Any((type) => ContainsKey(type.TypeHandle));
        }

        internal bool IsRegistered(Type entityType, Type formType)
        {
            // True if any type in the chain has the form type under any of its layouts.
            return GetTypes(entityType).Any((type) => IsRegisteredCore(type, formType));
        }

        private bool IsRegisteredCore(Type entityType, Type formType)
        {
            return TryGetValue(entityType.TypeHandle, out LayoutDictionary layouts) &&
                layouts.Any(item => item.Value.Contains(formType.TypeHandle));
        }

        internal IList<Type> GetFormTypes(Type entityType, string layout)
        {
            IEnumerable<Type> entityTypes = GetTypes(entityType);
            // The handles are copied into a new list of Types, so callers do not get the stored
            // collection.
            return GetFormTypesCore(entityTypes, layout).Select<RuntimeTypeHandle, Type>(Type.GetTypeFromHandle).ToList();
        }

        /// <summary>
        /// Order matters for precedence: the type itself, then every interface GetInterfaces
        /// reports, then each base type up to Object.
        /// </summary>
        private static IEnumerable<Type> GetTypes(Type entityType)
        {
            yield return entityType;
            foreach (Type implementedIf in entityType.GetInterfaces()) yield return implementedIf;
            while (entityType.BaseType != null)
            {
                yield return (entityType = entityType.BaseType);
            }
        }

        private ICollection<RuntimeTypeHandle> GetFormTypesCore(IEnumerable<Type> entityTypes, string layout)
        {
            // Example: layout "Detail", Customer has only an unnamed entry and its base class has
            // "Detail"; the base class's Detail forms win over Customer's unnamed ones.
            if (!layout.IsNullOrEmpty())
            {
                foreach (var entityType in entityTypes)
                {
                    var result = GetFormTypesForLayout(entityType, layout);
                    // The first type with a non-empty collection decides; later types are not
                    // merged in.
                    if (result.Count > 0) return result;
                }
            }

            foreach (var entityType in entityTypes)
            {
                var result = GetFormTypesWithoutLayout(entityType);
                if (result.Count > 0) return result;
            }

            // Nothing found in either pass gives the shared empty array.
            return emptyHandles;
        }

        private ICollection<RuntimeTypeHandle> GetFormTypesForLayout(Type entityType, string layout)
        {
            if (layout.IsNullOrEmpty()) return emptyHandles;
            if (TryGetValue(entityType.TypeHandle, out LayoutDictionary layouts) &&
                layouts.TryGetValue(layout, out ICollection<RuntimeTypeHandle> formTypeHandles))
            {
                return formTypeHandles;
            }
            return emptyHandles;
        }

        private ICollection<RuntimeTypeHandle> GetFormTypesWithoutLayout(Type entityType)
        {
            if (TryGetValue(entityType.TypeHandle, out LayoutDictionary layouts) &&
                layouts.TryGetValue(string.Empty, out ICollection<RuntimeTypeHandle> formTypeHandles))
            {
                return formTypeHandles;
            }
            return emptyHandles;
        }
    }
}
