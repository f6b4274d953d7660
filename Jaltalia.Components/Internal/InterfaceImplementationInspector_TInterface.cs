/*
 * Collects the concrete types assignable to TInterface from TInterface's own assembly and from
 * assemblies that reference it by name. The singleton Instance registers with AssemblyInspector in
 * its constructor. That gives it every already-inspected assembly at once, then each later load.
 * Found types build up in implementationTypes and are forwarded to this class's own listeners. All
 * of this runs under AssemblyInspector.SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Jaltalia.Internal
{
    public sealed class InterfaceImplementationInspector<TInterface> : IInspectionListener, IInterfaceImplementationInspector
        where TInterface : class
    {
        private const string AccessorSuffix = "_Accessor";

        /// <summary>
        /// These static fields are declared before Instance and so are initialized first. The
        /// constructor's registration replays assemblies into InspectAssembly, which needs them
        /// set.
        /// </summary>
        private static readonly Assembly InterfaceAssembly = typeof(TInterface).Assembly;
        private static readonly string   InterfaceAssemblyName = InterfaceAssembly.GetName().Name;

        private readonly List<Type> implementationTypes = new List<Type>();
        private readonly List<IInterfaceImplementationInspectionListener> listeners = new List<IInterfaceImplementationInspectionListener>();

        /// <summary>
        /// Instance field initializers run before this body, so the lists exist when the replay
        /// fills them during registration.
        /// </summary>
        private InterfaceImplementationInspector() => AssemblyInspector.RegisterListener(this);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void RegisterListener(IInterfaceImplementationInspectionListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            lock (AssemblyInspector.SyncRoot)
            {
                listeners.Add(listener);
                // A new listener first gets every type found so far. Because InspectAssembly also
                // runs under SyncRoot, no batch can slip in between the add and this first call.
                listener.InspectTypes(implementationTypes);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UnregisterListener(IInterfaceImplementationInspectionListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            lock (AssemblyInspector.SyncRoot)
            {
                listeners.Remove(listener);
            }
        }

        void IInspectionListener.InspectAssembly(Assembly assembly, Type[] types)
        {
            // The reference is matched by simple name only, so any version of the interface's
            // assembly counts.
            if (assembly != InterfaceAssembly && !assembly.GetReferencedAssemblies().Any(name => name.Name == InterfaceAssemblyName))
            {
                return;
            }

            if (types.IsNullOrEmpty())
            {
                return;
            }

            // Abstract classes are included, because only interfaces and types whose names end in
            // the accessor suffix are excluded.
            var newTypes = types.Where(IsMatchingInterfaceType).ToList();

            if (newTypes.Count > 0)
            {
                implementationTypes.AddRange(newTypes);
                // Listeners receive only this assembly's new types, not the whole list again.
                listeners.ForEach(listener => listener.InspectTypes(newTypes));
            }
        }

        private static bool IsMatchingInterfaceType(Type type)
        {
            return !type.IsInterface && typeof(TInterface).IsAssignableFrom(type) && !IsPrivateAccessor(type);
        }

        private static bool IsPrivateAccessor(Type type) => type.Name.EndsWith(AccessorSuffix, StringComparison.Ordinal);

        /// <summary>
        /// Must stay below InterfaceAssembly and InterfaceAssemblyName, because static initializers
        /// run in textual order and this one runs the constructor.
        /// </summary>
        public static InterfaceImplementationInspector<TInterface> Instance { get; } = new InterfaceImplementationInspector<TInterface>();
        public IEnumerable<Type> ImplementationTypes
        {
            get
            {
                lock (AssemblyInspector.SyncRoot)
                {
                    // Returns a snapshot taken under the lock, so callers can enumerate it while
                    // more assemblies load.
                    return implementationTypes.ToArray();
                }
            }
        }
    }
}
