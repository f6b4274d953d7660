/*
 * Finds the IDataContextHelper for an entity type and caches it, keyed by the type's handle. The
 * helper is read from the static "Helper" property of DataContextHelper<T>, closed over a concrete
 * type. A type with a public parameterless constructor is used as it is. A class or open generic
 * type without one is first mapped to the IBusinessEntity interface whose EntityInterfaceAttribute
 * names its abstract type. Under contention, GetOrAdd may run CreateHelper more than once for a
 * key, but only one result is stored.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    using Jaltalia.Reflection;

    internal static class DataContextHelper
    {
        /// <summary>
        /// Reflection reads this property by name on the closed DataContextHelper&lt;T&gt;, so the
        /// string must match that property.
        /// </summary>
        internal const string helperProperty = "Helper";

        /// <summary>
        /// The concurrency level is twice the processor count, and the initial capacity is 101
        /// buckets.
        /// </summary>
        private static readonly ConcurrentDictionary<RuntimeTypeHandle, IDataContextHelper> helpers =
            new ConcurrentDictionary<RuntimeTypeHandle, IDataContextHelper>(
                Environment.ProcessorCount * 2,
                101);

        internal static IDataContextHelper GetHelper(Type entityType)
            => helpers.GetOrAdd(entityType.TypeHandle, CreateHelper);

        private static IDataContextHelper CreateHelper(RuntimeTypeHandle typeHandle)
        {
            var entityType = Type.GetTypeFromHandle(typeHandle);

            Check.TypeIs<IBusinessEntity>(entityType);

            // Classes must pass an additional base-class check. Interfaces only need the
            // IBusinessEntity check above.
            if (entityType.IsClass)
            {
                // Classes must be BusinessEntityBase derived
                Check.TypeIs<BusinessEntityBase>(entityType);
            }

            if (entityType.GetConstructor(Type.EmptyTypes) != null)
            {
                // The type has a default constructor, it's either a class, or
                // an interface decorated with attributes providing for the creation
                // so it'll work with Activator.CreateInstance<T>()
                return typeof(DataContextHelper<>).MakeGenericType(entityType)
                    .GetPropertyValue<IDataContextHelper>(helperProperty);
            }

            var interfaceType = entityType;

            // A type that is neither a class nor an open generic keeps its own type here. For it,
            // only the checks below apply.
            if (entityType.IsClass || entityType.ContainsGenericParameters)
            {
                // Search for the entity's interface so types that are derived from classes
                // or the abstract base class itself can work with the Add/List etc. methods
                interfaceType = AbstractTypeToInterface(entityType);
            }

            Check.TypeIs<IBusinessEntity>(interfaceType);

            // A type that was not mapped and is not an interface, such as a struct, fails here.
            if (!interfaceType.IsInterface)
            {
                throw ExceptionBuilder.MissingInterface<IBusinessEntity>(entityType);
            }

            return typeof(DataContextHelper<>).MakeGenericType(interfaceType)
                .GetPropertyValue<IDataContextHelper>(helperProperty);
        }

        private static Type AbstractTypeToInterface(Type abstractType)
        {
            // A closed generic is reduced to its definition before the comparison. For example,
            // Base<int> becomes Base<>, so it matches an attribute that names Base<>.
            var definition = abstractType.IsGenericType && !abstractType.IsGenericTypeDefinition
                                 ? abstractType.GetGenericTypeDefinition()
                                 : abstractType;

            // The first interface that matches is returned. GetInterfaces does not guarantee any
            // particular order.
            foreach (var type in abstractType.GetInterfaces())
            {
                if (typeof(IBusinessEntity)
                        .IsAssignableFrom(type)
                    && InterfaceToAbstractType(type) == definition)
                {
                    return type;
                }
            }

            // This is reached when no IBusinessEntity interface names this type, or its generic
            // definition, as its abstract entity type.
            throw ExceptionBuilder.MissingInterface<IBusinessEntity>(abstractType);
        }

        /// <summary>
        /// Returns null when the interface has no EntityInterfaceAttribute. Because inherit is
        /// false, the attribute must sit on this interface itself.
        /// </summary>
        internal static Type InterfaceToAbstractType(this Type interfaceType)
            => interfaceType.GetCustomAttributes<EntityInterfaceAttribute>(false)
                .FirstOrDefault()
                ?.AbstractEntityType;
    }
}
