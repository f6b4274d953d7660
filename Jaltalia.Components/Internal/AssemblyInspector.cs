/*
 * Tracks loaded assemblies that pass a relevance filter and passes each one, with its types, to
 * every registered listener. The first RegisterListener call hooks AppDomain.AssemblyLoad and
 * scans the assemblies already loaded. Each later registration replays only the assemblies
 * inspected so far to the new listener. SyncRoot guards the listener list and the inspected list,
 * and InterfaceImplementationInspector<TInterface> locks on the same object, so assembly
 * inspection and that class's listener bookkeeping never interleave.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Jaltalia.Diagnostics;
using Jaltalia.Reflection;

namespace Jaltalia.Internal
{
    /// <summary>
    ///     Inspects assemblies that are loaded (now or later).
    /// </summary>
    public static class AssemblyInspector
    {
        private static readonly JaltaliaLog                       logger            = new JaltaliaLog(typeof(AssemblyInspector));
        /// <summary>
        /// An assembly is added only after every listener has seen it. If GetTypes or a listener
        /// throws, the assembly stays out and can be inspected again on a later load.
        /// </summary>
        private static readonly System.Collections.Generic.List<Assembly> inspectedAssemblies = new System.Collections.Generic.List<Assembly>();

        /// <summary>
        /// Entries are prefixes compared ordinally against the assembly FullName, so "Remotion"
        /// also excludes every assembly whose full name starts with "Remotion".
        /// </summary>
        private static readonly System.Collections.Generic.List<string> assembliesToIgnore =
            new System.Collections.Generic.List<string>
            {
                "DocumentFormat.OpenXml",
                "Microsoft.VisualStudio",
                "Remotion"
            };

        /// <summary>
        /// Stays null until the first registration. Null also means the AssemblyLoad handler is not
        /// hooked, which the rollback in RegisterListener restores.
        /// </summary>
        private static System.Collections.Generic.List<IInspectionListener> listeners;

        public static object SyncRoot { get; } = new object();

        /// <summary>
        /// A prefix already in the list is not added twice. A new prefix only affects assemblies
        /// inspected after this call.
        /// </summary>
        public static void AddAssemblyToIgnore(string partialName)
        {
            if (!assembliesToIgnore.Contains(partialName))
            {
                assembliesToIgnore.Add(partialName);
            }
        }

        public static void RegisterListener(IInspectionListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            lock (SyncRoot)
            {
                if (listeners == null)
                {
                    // The handler is hooked before the scan, so assemblies loaded while scanning
                    // are not missed. The Contains check in InspectAssembly stops an assembly seen
                    // both ways from being reported twice.
                    AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
                    listeners                            =  new System.Collections.Generic.List<IInspectionListener> {listener};

                    try
                    {
                        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            InspectAssembly(assembly);
                        }
                    }
                    catch
                    {
                        // If any assembly fails to inspect, the state is reset to unregistered and
                        // the exception is rethrown. The next registration then starts the hook
                        // and the full scan again.
                        AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomain_AssemblyLoad;
                        listeners = null;
                        inspectedAssemblies.Clear();
                        throw;
                    }
                }
                else
                {
                    listeners.Add(listener);

                    // The snapshot is taken so the list can't change during the replay. Types are
                    // read again through GetTypes for each assembly.
                    foreach (var assembly in inspectedAssemblies.ToArray())
                    {
                        listener.InspectAssembly(assembly, GetTypes(assembly));
                    }
                }
            }
        }

        private static Exception GetTypeLoadException(ReflectionTypeLoadException exception)
        {
            // Returns the first loader exception, wrapped, when there is one. Otherwise it returns
            // the ReflectionTypeLoadException itself, wrapped.
            if (exception.LoaderExceptions.IsNullOrEmpty())
            {
                return exception.WrapWithClone();
            }

            return exception.LoaderExceptions[0].WrapWithClone();
        }

        private static void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Reflection-only, Microsoft and resource assemblies are filtered out here, before the
            // lock. The initial scan in RegisterListener applies only IsRelevant.
            if (!args.LoadedAssembly.ReflectionOnly && !args.LoadedAssembly.IsMicrosoftAssembly()
                                                    && !args.LoadedAssembly.IsResourceAssembly())
            {
                lock (SyncRoot)
                {
                    InspectAssembly(args.LoadedAssembly);
                }
            }
        }

        private static void InspectAssembly(Assembly assembly)
        {
            if (inspectedAssemblies.Contains(assembly))
            {
                return;
            }

            if (!IsRelevant(assembly))
            {
                return;
            }

            var types = GetTypes(assembly);

            if (listeners != null)
            {
                foreach (var listener in listeners)
                {
                    listener.InspectAssembly(assembly, types);
                }
            }

            inspectedAssemblies.Add(assembly);
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Wir wollen auf jeden Fall die korrekte Exception haben")]
        internal static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                logger.WarnFormat(e, "GetTypes({0})", assembly);
                // The full ReflectionTypeLoadException is logged first. After that it is replaced,
                // so callers see only the specific loader failure.
                throw GetTypeLoadException(e);
            }
        }

        internal static bool IsRelevant(Assembly assembly)
        {
            // An assembly is relevant when it is not dynamic, matches no ignore prefix, and has no
            // public key. An assembly whose FullName is null gives false for every prefix, so it
            // is not ignored.
            return !assembly.IsDynamic && !assembliesToIgnore.Any(name => assembly.FullName?.StartsWith(name, StringComparison.Ordinal) == true)
                   && assembly.GetName().GetPublicKey().IsNullOrEmpty();
        }
    }
}
