/*
 * Hands out one IInterfaceImplementationInspector per interface type, cached by type handle. The
 * inspector comes from reading the static Instance property of the closed
 * InterfaceImplementationInspector<T>, which creates that singleton and registers it with
 * AssemblyInspector. LoadImplementationLibraries loads assemblies by file mask from the main
 * assembly's directory. Their load events then reach the registered inspectors.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.Reflection;

namespace Jaltalia.Internal
{
    public static class InterfaceImplementationInspector
    {
        /// <summary>
        /// The masks are applied to files in the main assembly's directory. The Contracts mask also
        /// matches names with further parts after "Contracts", such as "X.Contracts.Shared.dll".
        /// </summary>
        private const string BusinessLogicFileMask = "*.BusinessLogic.dll";
        private const string ContractsFileMask     = "*.Contracts*.dll";
        private const string ServicesFileMask      = "*.Services.dll";

        private static readonly ICacheDictionary<RuntimeTypeHandle, IInterfaceImplementationInspector> inspectors =
            new CacheDictionary<RuntimeTypeHandle, IInterfaceImplementationInspector>();

        private static bool implementationLibrariesLoaded;

        public static IInterfaceImplementationInspector Get(Type interfaceType)
        {
            if (interfaceType == null)
            {
                throw new ArgumentNullException(nameof(interfaceType));
            }

            // GetCore runs only on a cache miss, so each interface type gets one inspector.
            return inspectors.GetValue(interfaceType.TypeHandle, GetCore);
        }

        private static IInterfaceImplementationInspector GetCore(RuntimeTypeHandle typeHandle)
        {
            var interfaceType        = Type.GetTypeFromHandle(typeHandle);
            // MakeGenericType throws ArgumentException for a value type, because the generic type
            // requires a class.
            var inspectorGenericType = typeof(InterfaceImplementationInspector<>).MakeGenericType(interfaceType);

            // The closed type in nameof only produces the string "Instance". The real read goes
            // through the type built above.
            return inspectorGenericType.GetPropertyValue<IInterfaceImplementationInspector>(nameof(InterfaceImplementationInspector<INotifyPropertyChanged>
                                                                                                      .Instance));
        }

        /// <summary>
        /// Lädt die Bibliotheken für das Auffinden der gefundenen Typen
        /// </summary>
        public static void LoadImplementationLibraries()
        {
            // Returns early when the libraries were loaded before, or when the main assembly has
            // no file location. The flag is set only after all three masks finish, so an exception
            // from Assembly.Load leaves the work open for a retry.
            if (implementationLibrariesLoaded || EnvironmentHelper.MainAssembly.Location.IsNullOrEmpty())
            {
                return;
            }

            var currentPath = Path.GetDirectoryName(EnvironmentHelper.MainAssembly.Location);

            LoadImplementationLibraries(currentPath, BusinessLogicFileMask);
            LoadImplementationLibraries(currentPath, ContractsFileMask);
            LoadImplementationLibraries(currentPath, ServicesFileMask);

            implementationLibrariesLoaded = true;
        }

        private static void LoadImplementationLibraries(string path, string fileMask)
        {
            var finder = new FileFinder {SearchDirectory = path, FileMask = fileMask};

            if (finder.Find())
            {
                foreach (var file in finder.Files)
                {
                    // Loads by the simple name taken from the file name, so the runtime resolves
                    // the assembly through its normal probing, not from this exact path.
                    Assembly.Load(Path.GetFileNameWithoutExtension(file));
                }
            }
        }
    }
}
