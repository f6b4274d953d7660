namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Jaltalia.ComponentModel;
    using Jaltalia.Internal;

    /// <summary>Used to obtain information about known <see cref="BusinessEntity{TEntity,TData}"/>-derived types.</summary>
    public static class EntityTypeInspector
    {
        /// <summary>
        /// Keyed by data holder type; each list holds every concrete entity type sharing that data
        /// holder. Only read or written under AssemblyInspector.SyncRoot, so the dictionary itself
        /// needs no locking.
        /// </summary>
        private static readonly Dictionary<RuntimeTypeHandle, EntityTypeList> dataAndEntityTypes = new Dictionary<RuntimeTypeHandle, EntityTypeList>(47);
        private static readonly List<Assembly> inspectedAssemblies = new List<Assembly>();

        /// <summary>Inspects the entity type definitions of an assembly when an entity type from it is referenced.</summary>
        private static void InspectAssembly(Assembly assembly)
        {
            // Each assembly is scanned at most once; a second call for an assembly already scanned
            // returns without adding anything.
            if (inspectedAssemblies.Contains(assembly)) return;
            inspectedAssemblies.Add(assembly);

            // Inspect each type from this assembly
            foreach (var type in AssemblyInspector.GetTypes(assembly)) {
                // Does it inherit Jaltalia.PersistenceFramework.BusinessEntity<,>?
                if (!type.ContainsGenericParameters && !type.IsAbstract && !type.IsInterface && typeof(BusinessEntityBase).IsAssignableFrom(type)) {
                    // Store entity type with its associated data type
                    var dataType = GetDataType(type);
                    var typeHandle = type.TypeHandle;
                    EntityTypeList entityTypes;
                    // The first entity found for a data type only registers it. Inspection is
                    // deferred until InspectDataHolderType marks the list as inspected.
                    if (!dataAndEntityTypes.TryGetValue(dataType.TypeHandle, out entityTypes)) {
                        entityTypes = new EntityTypeList {typeHandle};
                        dataAndEntityTypes.Add(dataType.TypeHandle, entityTypes);
                    }
                    else if (!entityTypes.Contains(typeHandle)) {
                        entityTypes.Add(typeHandle);
                        // If the data holder was already inspected, an entity discovered later
                        // would otherwise never get its metadata created, so it is inspected right
                        // away.
                        if (entityTypes.Inspected) InspectBusinessEntity(type, System.Type.GetTypeFromHandle(dataType.TypeHandle));
                    }
                }
            }
        }

        private static void InspectBusinessEntity(Type entityType, Type dataType)
        {
            // Ensure static type initializers are executed (AKA: class constructors)
            RunClassConstructorsRecursive(entityType);

            // Retrieve entity metadata and logic
            foreach (var attribute in entityType.GetCustomAttributes<PersistenceFrameworkCoreAttribute>(true)) {
                attribute.CreatePersistenceFrameworkInfo(dataType, entityType);
            }
        }

        /// <summary>
        /// Runs base types first, so a derived type's static initializer can rely on metadata its
        /// bases registered. Nested types run before the type itself.
        /// </summary>
        private static void RunClassConstructorsRecursive(Type type)
        {
            Type baseType = type.BaseType;
            // Stops at object. A type whose BaseType is null (an interface) would recurse with
            // null, so only class types are expected here.
            if (baseType != typeof(object)) RunClassConstructorsRecursive(baseType);

            foreach (var nestedType in type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) RunClassConstructorsRecursive(nestedType);
            try {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            catch (TypeInitializationException ex) {
                // The runtime caches a failed type initializer and throws
                // TypeInitializationException on every later access. Rethrowing the inner
                // exception surfaces the real cause to the caller.
                throw ex.WrapWithInnerException();
            }
        }

        /// <summary>Inspects the given business entity type into full metadata.</summary>
        /// <typeparam name="TEntity">The business entity type being inspected, which must inherit from the generic <see cref="BusinessEntity{TEntity,TData}"/> base class.</typeparam>
        /// <typeparam name="TData">The associated data holder type of the business entity.</typeparam>
        /// <returns>Always true.</returns>
        internal static bool InspectBusinessEntityType<TEntity, TData>() where TEntity : class, IBusinessEntity<TData> where TData : class, new()
        {
            Type dataType = typeof(TData);
            Type entityType = typeof(TEntity);

            // The same lock as assembly scanning and InspectDataHolderType, so the map and the
            // Inspected flags change under one lock.
            lock (AssemblyInspector.SyncRoot) {
                // Marks this entity pairing as currently being inspected, so code reached from the
                // static constructors run below can tell it is inside inspection. Reset in finally
                // even when inspection throws.
                EntityInfo<TEntity, TData>.Inspecting = true;
                try {
                    EntityTypeList entityTypes;
                    // An unknown data type means its assembly was never scanned. A known data type
                    // that lacks this entity means the entity lives in a different assembly, so
                    // that assembly is scanned instead.
                    if (!dataAndEntityTypes.TryGetValue(dataType.TypeHandle, out entityTypes)) {
                        InspectAssembly(dataType.Assembly);
                    }
                    else if (!entityTypes.Contains(entityType.TypeHandle)) {
                        InspectAssembly(entityType.Assembly);
                    }
                    // Re-reads the map because the scans above may have just added the entry. If
                    // no entry exists even after scanning, nothing is inspected and the method
                    // still returns true.
                    if (dataAndEntityTypes.TryGetValue(dataType.TypeHandle, out entityTypes) && !entityTypes.Inspected) InspectDataHolderType(dataType.TypeHandle);
                }
                finally {
                    EntityInfo<TEntity, TData>.Inspecting = false;
                }
            }

            return true;
        }

        /// <summary>Attempts to locate the associated data type for a given business entity type.</summary>
        /// <param name="entityType">The business entity type to examine for association metadata. Must inherit <c>BusinessEntity&lt;,&gt;</c>.</param>
        /// <returns>The associated data type of <paramref name="entityType"/>, or <see langword="null"/> if no association information could be found.</returns>
        public static Type GetDataType(Type entityType)
        {
            while (entityType != null && (!entityType.IsGenericType || entityType.GetGenericTypeDefinition() != typeof(BusinessEntity<,>))) entityType = entityType.BaseType;
            // Reached when no type in the chain is a closed BusinessEntity<,>, so the caller
            // receives null instead of an exception.
            if (entityType == null) return null;
            // Index 1 is TData in BusinessEntity<TEntity,TData>.
            return entityType.GetGenericArguments()[1];
        }

        /// <summary>Attemps to inspect business entity types associated with a specified data holder type into full metadata.</summary>
        /// <param name="dataTypeHandle">The data type of the holder for the relevant business entity (or entities).</param>
        /// <returns>A list of type handles of business entities associated with <paramref name="dataTypeHandle"/>.</returns>
        /// <exception cref="InvalidOperationException"><paramref name="dataTypeHandle"/> could not be found among the known types, and is therefore not associated with any <see cref="BusinessEntity{TEntity,TData}"/> implementations.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IList<RuntimeTypeHandle> InspectDataHolderType(RuntimeTypeHandle dataTypeHandle)
        {
            EntityTypeList entityTypes = null;
            var dataType = System.Type.GetTypeFromHandle(dataTypeHandle);

            lock (AssemblyInspector.SyncRoot) {
                if (!dataAndEntityTypes.TryGetValue(dataTypeHandle, out entityTypes)) {
                    // We do not know this type. Try inspecting assembly.
                    InspectAssembly(dataType.Assembly);
                    // Retry, because assembly inspection might have populated the type list.
                    if (!dataAndEntityTypes.TryGetValue(dataTypeHandle, out entityTypes)) throw ExceptionBuilder.InvalidOperation(InternalErrors.ObjectUnregistered, dataType.Name);
                }

                // Ensure processing
                if (!entityTypes.Inspected) {
                    // Set before any initializer runs, so reentrant calls from static constructors
                    // or attributes see it as inspected and do not recurse. If inspection throws
                    // part way, it is not retried.
                    entityTypes.Inspected = true;

                    // Ensure static constructors are executed
                    RunClassConstructorsRecursive(dataType);

                    // Retrieve info for associated data holder type
                    foreach (var attribute in dataType.GetCustomAttributes<PersistenceFrameworkCoreAttribute>(true)) {
                        // A null entity type makes the attribute create metadata for the data
                        // holder alone. Entity metadata is created after this, in
                        // InspectBusinessEntity.
                        attribute.CreatePersistenceFrameworkInfo(dataType, null);
                    }

                    // Inspect each business entity type using this data type
                    foreach (var entityTypeHandle in entityTypes) InspectBusinessEntity(Type.GetTypeFromHandle(entityTypeHandle), dataType);
                }
            }

            // Returns the live list, not a copy. Later assembly scans can still add to it.
            return entityTypes;
        }

        /// <summary>Contains a list of all known business entity types.</summary>
        public static IEnumerable<Type> KnownBusinessEntityTypes
        {
            get
            {
                // Copied to a list while holding the lock, so callers can enumerate it without
                // holding the lock.
                lock (AssemblyInspector.SyncRoot) return dataAndEntityTypes.SelectMany(list => list.Value.Select(Type.GetTypeFromHandle)).ToList();
            }
        }

        /// <summary>Provides a list of associated business entity type handles.</summary>
        private sealed class EntityTypeList : List<RuntimeTypeHandle>
        {
            /// <summary>
            /// Capacity 1 because a data holder usually has a single entity type.
            /// </summary>
            internal EntityTypeList() : base(1)
            {
            }

            /// <summary>Gets or sets a value indicating whether the associated business entities have been inspected into full metadata.</summary>
            internal bool Inspected { get; set; }
        }
    }
}
