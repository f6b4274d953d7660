using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Jaltalia.Reflection
{
    /// <summary>
    /// A helper class that adds an assembly resolver to the current <see cref="AppDomain"/> by scanning the directory of the executing assembly
    /// for dlls and resolve them when needed.
    /// </summary>
    public static class AssemblyResolver
    {
        private static readonly ConcurrentDictionary<string, string> resolvedAssemblies = new ConcurrentDictionary<string, string>();
        private static IDictionary<string, FileInfo> foundAssemblies;

        /// <summary>
        /// Initializes the scanning and resolving all neccessary modules for this application.
        /// </summary>
        /// <remarks>This method need only be called once during the initialization stage of the application. Subsequent calls will be ignored.</remarks>
        /// <param name="exclusions">Optional names of assembly to exclude from loading.</param>
        /// <param name="filter">Optional method to determine whether or not an assembly should be added to that list of allowed assemblies.</param>
        public static void Initialize(ICollection<string> exclusions = null, Func<string, bool> filter = null)
        {
            // We need only be loaded once, no additional initialization after the first call.
            if (foundAssemblies is object)
                return;

            // An empty collection keeps the Where clause free of null checks.
            if (exclusions is null)
                exclusions = Array.Empty<string>();

            if (filter is null)
                filter = ShouldLoad;

            // Only the folder holding this assembly is scanned, not subfolders and not the current
            // working directory.
            var directory = Path.GetDirectoryName(typeof(AssemblyResolver).Assembly.Location);
            var files = new DirectoryInfo(directory).GetFiles("*.dll");

            // Keys are simple assembly names, or the file name when the file is not a managed
            // assembly; two files with the same key make ToDictionary throw.
            foundAssemblies = files
                .Where(file => !exclusions.Contains(file.Name) && filter(file.Name)).ToDictionary(GetAssemblyName);

            // The handler is attached only after foundAssemblies is filled, so a resolve request
            // never sees a null dictionary.
            InitializeCore();
        }

        public static bool ShouldLoad(string name)
        {
            if (name is null)
                return false;

            // Ordinal, case-sensitive prefixes; a file named "Lib..." still passes this default
            // filter.
            return !name.StartsWith("lib", StringComparison.Ordinal) &&
                !name.StartsWith("msv", StringComparison.Ordinal) &&
                !name.StartsWith("zlib", StringComparison.Ordinal) &&
                !name.StartsWith("git2", StringComparison.Ordinal);
        }

        private static string GetAssemblyName(FileInfo file)
        {
            try
            {
                return AssemblyName.GetAssemblyName(file.FullName).Name;
            }
            catch (BadImageFormatException)
            {
                // Native or otherwise unreadable files still get a key, so they stay in the
                // dictionary under their file name.
                return file.Name;
            }
        }

        private static bool ShouldLoadAssembly(string assemblyName)
        {
            // Satellite resource lookups are skipped so they fall back to the runtime's normal
            // probing instead of loading a main assembly.
            return !assemblyName.Contains("resources", StringComparison.Ordinal);
        }

        private static void InitializeCore()
        {
            var domain = AppDomain.CurrentDomain;
            // The lambda is never unsubscribed, so the handler lives as long as the AppDomain.
            domain.AssemblyResolve += (a, args) => ResolveAssemblyHandler(args.Name);
        }

        private static Assembly ResolveAssemblyHandler(string name)
        {
            // Each full display name is attempted once; a repeated request for the same name
            // returns the assembly the first attempt loaded, if any.
            if (name is null)
                return null;

            if (!resolvedAssemblies.TryAdd(name, name))
                return FindLoadedAssembly(name);

            return ResolveAssembly(name);
        }

        private static Assembly FindLoadedAssembly(string assemblyName)
        {
            var simpleName = new AssemblyName(assemblyName).Name;
            if (simpleName is null || !foundAssemblies.TryGetValue(simpleName, out var file))
                return null;

            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => !assembly.IsDynamic &&
                string.Equals(assembly.Location, file.FullName, StringComparison.OrdinalIgnoreCase));
        }

        internal static Assembly ResolveAssembly(string assemblyName)
        {
            if (ShouldLoadAssembly(assemblyName))
            {
                var assemblyNameObj = new AssemblyName(assemblyName);
                var name = assemblyNameObj.Name;

                if (name is object && foundAssemblies.TryGetValue(name, out var file))
                    return Assembly.LoadFrom(file.FullName);
            }

            return null;
        }
    }
}
