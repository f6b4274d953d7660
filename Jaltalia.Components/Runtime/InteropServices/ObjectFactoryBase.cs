/*
 * Lets COM create .NET objects by assembly-qualified type name and returns each one wrapped in a
 * JaltaliaDispatchWrapper. The static constructor runs once, before first use. It finds the bin
 * directory from the calling stack, configures the application from it, loads every DLL beneath it
 * and completes application initialization. BinDirectory is recomputed from a fresh stack trace on
 * each access.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Jaltalia.Diagnostics;
using Jaltalia.Internal;
using Jaltalia.Messaging.Internal.Interop;
using Jaltalia.Reflection;
using Jaltalia.Runtime.InteropServices.ComInterop;

namespace Jaltalia.Runtime.InteropServices
{
    /// <summary>
    /// Creates COM wrapper instances from .NET types.
    /// </summary>
    [ComVisible(true)]
    public abstract class ObjectFactoryBase
    {
        /// <summary>
        /// Assigned in the static constructor after SetWebConfig and shared by all instances for
        /// error logging.
        /// </summary>
        private static readonly JaltaliaLog logger;

        [SuppressMessage("Performance", "CA1810:Initialize reference type static fields inline")]
        static ObjectFactoryBase()
        {
            // Runs before the logger exists and outside the try block, so a failure here is never
            // logged. Like any exception from a static constructor, it surfaces as
            // TypeInitializationException.
            ApplicationInitializationHelper.SetWebConfig(BinDirectory);
            logger = new JaltaliaLog(typeof(ObjectFactoryBase));

            // Load all the DLLs into our domain
            try
            {
                // Every assembly is loaded first, and only then is initialization completed.
                LoadAllAssembliesInBinDirectory();
                ApplicationInitializationHelper.EnsureInitialized();
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                throw;
            }
        }

        /// <summary>
        /// Creates a COM wrapper instance from the specified type.
        /// </summary>
        /// <param name="typeName">The typename suffixed with its assembly.</param>
        public IReflect CreateObject(string typeName)
        {
            try
            {
                // Type.GetType with throwOnError true throws for an unresolvable name.
                // Activator.CreateInstance needs a parameterless constructor. Both failures are
                // logged and rethrown unchanged.
                var instance = CreateObjectByName(typeName);
                return new JaltaliaDispatchWrapper(instance);
            }
            catch (Exception exception)
            {
                logger.Error(exception);
                throw;
            }
        }

        private static void LoadAllAssembliesInBinDirectory()
        {
            // Subfolders are searched too. EnumerateFiles yields full paths because BinDirectory
            // comes from an absolute Location, so Path.Combine returns assemblyName unchanged.
            // Files that are not .NET assemblies throw BadImageFormatException and are skipped;
            // other load errors propagate.
            foreach (var assemblyName in Directory.EnumerateFiles(BinDirectory, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    Assembly.LoadFrom(Path.Combine(BinDirectory, assemblyName));
                }
                catch (BadImageFormatException)
                {
                }
            }
        }

        private static object CreateObjectByName(string typeName)
        {
            var type = Type.GetType(typeName, true);
            return Activator.CreateInstance(type);
        }

        private static string BinDirectory => Path.GetDirectoryName(GetMainAssembly().Location);

        /// <summary>
        /// Walks the stack from the outermost frame inward and takes the first assembly that
        /// CanIgnore rejects. For example, with 5 frames it checks indexes 4, 3, 2 and 1, then
        /// stops before frame 0. At that point it keeps frame 1's assembly even if that one is
        /// ignorable. The fallbacks apply only when that assembly is null.
        /// </summary>
        private static Assembly GetMainAssembly()
        {
            var stackTrace = new System.Diagnostics.StackTrace();

            // Get the assembly where the stack frame originated
            var frameIndex = stackTrace.FrameCount - 1;
            var assembly = stackTrace.GetFrame(frameIndex)?.GetMethod()?.Module?.Assembly;
            while (CanIgnore(assembly))
            {
                // Try to get the next frame-assembly staring at the end
                if (--frameIndex <= 0)
                    break;

                assembly = stackTrace.GetFrame(frameIndex)?.GetMethod()?.Module?.Assembly;
            }

            return assembly ?? Assembly.GetEntryAssembly() ?? typeof(System.Security.AccessControl.ObjectAccessRule).Assembly;
        }

        /// <summary>
        /// Ignores missing, GAC, Microsoft and App_Web assemblies, as well as this component
        /// library itself.
        /// </summary>
        private static bool CanIgnore(Assembly assembly)
        {
            return assembly == null ||
                assembly.GlobalAssemblyCache ||
                assembly.IsMicrosoftAssembly() ||
                assembly.FullName.StartsWith("App_Web", StringComparison.Ordinal) ||
                assembly.GetName().Name == "Jaltalia.Components";
        }
    }
}
