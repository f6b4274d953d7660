/*
 * Reads binding redirects from an "interop.config" file into a map keyed by simple assembly name.
 * An AssemblyResolve handler on the current domain uses that map to load the redirected version of
 * a failing assembly. SetWebConfig fills the map, points the domain's configuration file at
 * interop.config and initializes the connection if needed. Until SetWebConfig runs, the map is
 * empty and the handler loads requested names as given. Creating an instance first loads
 * implementation libraries, then runs the configured IApplicationInitializer when the interop
 * section is available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Jaltalia.Data;
using Jaltalia.Internal;
using InteropSection = Jaltalia.Configuration.JaltaliaConfigurationSectionBase<Jaltalia.Configuration.Interop.InteropConfigurationSection>;

namespace Jaltalia.Messaging.Internal.Interop
{
    /// <summary>
    /// Provides a service for initializing application by instantiating
    /// an implementation of <see cref="IApplicationInitializer"/> that was
    /// specified in "interop.config" file and invoking Initialize method.
    /// </summary>
    public sealed partial class ApplicationInitializationHelper : InitializationHelperBase<ApplicationInitializationHelper>
    {
        /// <summary>
        /// Static field initializers run before this body, so the handler sees an empty map and an
        /// empty resolved set rather than nulls on its first call.
        /// </summary>
        static ApplicationInitializationHelper()
        {
            // The handler is attached once, when the type is first used, and stays attached for
            // the life of the domain.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        /// <summary>Initializes a new instance of the <see cref="ApplicationInitializationHelper"/> class.</summary>
        internal ApplicationInitializationHelper()
        {
            // Libraries are loaded before the interop check, so this happens even when no
            // interop.config is present.
            InterfaceImplementationInspector.LoadImplementationLibraries();

            // ApplicationInitializer is accessed only if "interop.config" file has been set
            if (!InteropSection.IsAvailable)
            {
                return;
            }

            // Passing true makes an unknown type name throw rather than return null.
            Type type = Type.GetType(InteropSection.Settings.ApplicationInitializerType, true);
            // Activator needs a parameterless constructor on the configured type; the cast throws
            // if the type does not implement IApplicationInitializer.
            var initializer = (IApplicationInitializer)Activator.CreateInstance(type);
            initializer.Initialize();
        }

        internal static void SetWebConfig(string binDirectory)
        {
            var appDirectory = new DirectoryInfo(binDirectory);
            // The config file sits in the parent of the bin directory: a bin path of app/bin gives
            // app/interop.config. A missing file makes ReadAllText throw before any state is
            // changed.
            var interopConfigFile = Path.Combine(appDirectory.Parent.FullName, "interop.config");
            var configText = File.ReadAllText(interopConfigFile);

            // The whole map is replaced, not merged, so each call keeps only the redirects of the
            // file it read last.
            assemblyMapping = CreateAssemblyMapping(configText);
            // The map and the domain's configuration file are both set before the connection is
            // initialized, so that step already runs with them in place.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", interopConfigFile);
            if (!JaltaliaConnection.IsInitialized)
            {
                JaltaliaConnection.Initialize();
            }
        }

        internal static IDictionary<string, AssemblyName> CreateAssemblyMapping(string configFileContent)
        {
            var result = new Dictionary<string, AssemblyName>();
            // All three element names live in the asm.v1 namespace that .NET binding-redirect
            // configuration uses; un-namespaced elements with these names are not matched.
            XName assemblyBinding = XName.Get("assemblyBinding", "urn:schemas-microsoft-com:asm.v1");
            XName assemblyIdentity = XName.Get("assemblyIdentity", "urn:schemas-microsoft-com:asm.v1");
            XName bindingRedirect = XName.Get("bindingRedirect", "urn:schemas-microsoft-com:asm.v1");
            // Malformed XML makes Parse throw an XmlException.
            XElement xmlRoot = XElement.Parse(configFileContent);
            // A config without runtime or assemblyBinding gives an empty map, not an error.
            XElement? runtimeElement = xmlRoot.Element("runtime");
            if (runtimeElement == null)
            {
                return result;
            }

            var assemblyBindingElement = runtimeElement.Element(assemblyBinding);
            if (assemblyBindingElement == null)
            {
                return result;
            }

            // Children of assemblyBinding without both an assemblyIdentity and a bindingRedirect
            // are skipped; a bindingRedirect without newVersion throws NullReferenceException.
            var enumerable = from assembly in assemblyBindingElement.Elements()
                             let identity = assembly.Element(assemblyIdentity)
                             let redirect = assembly.Element(bindingRedirect)
                             where identity != null && redirect != null
                             select new
                             {
                                 // A missing culture or publicKeyToken attribute is carried on as
                                 // null.
                                 Name = identity.Attribute("name").Value,
                                 Version = new Version(redirect.Attribute("newVersion").Value),
                                 Culture = identity.Attribute("culture"),
                                 PublicKeyToken = identity.Attribute("publicKeyToken")
                             };

            // ToDictionary throws ArgumentException if two entries share an assembly name.
            return enumerable.ToDictionary(assembly => assembly.Name, assembly => CreateAssemblyName(assembly.Name, assembly.Version, assembly.Culture, assembly.PublicKeyToken));
        }

        /// <summary>
        /// A missing culture attribute counts the same as an explicit "neutral".
        /// </summary>
        private static bool IsNeutralCulture(XAttribute culture) => culture == null || culture.Value == "neutral";

        /// <summary>
        /// Turns each pair of hex digits into one byte: "0a1b" gives {0x0A, 0x1B}. An odd-length
        /// string makes the last Substring call throw.
        /// </summary>
        private static byte[] GetPublicKeyToken(string publicKeyToken)
        {
            var buffer = new byte[publicKeyToken.Length / 2];
            for (int i = 0; i < publicKeyToken.Length; i += 2)
            {
                buffer[i / 2] = Convert.ToByte(publicKeyToken.Substring(i, 2), 16);
            }

            return buffer;
        }

        private static Assembly? CurrentDomain_AssemblyResolve(object? sender, ResolveEventArgs args)
        {
            // Each name is tried only once; a repeated resolve request for it gets the redirect
            // target that an earlier request loaded, else null, which also stops recursion when
            // Assembly.Load re-raises this event.
            if (!resolvedAssemblies.TryAdd(args.Name))
            {
                return assemblyMapping.TryGetValue(new AssemblyName(args.Name).Name, out var v)
                    ? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.FullName == v.FullName)
                    : null;
            }

            // The first request for a name goes through ResolveAssembly with the current map.
            return ResolveAssembly(assemblyMapping, args.Name);
        }

        internal static Assembly? ResolveAssembly(IDictionary<string, AssemblyName> mapping, string assemblyName)
        {
            // A null result tells the runtime the handler could not supply the assembly.
            if (ShouldLoadAssembly(assemblyName))
            {
                // The lookup key is the simple name, so any requested version is replaced: a
                // request for Foo 1.0 with a Foo to 2.0 redirect loads Foo 2.0.
                if (mapping.TryGetValue(new AssemblyName(assemblyName).Name, out var v))
                {
                    return Assembly.Load(v);
                }

                // Without a redirect, the requested full name is loaded as given.
                return Assembly.Load(assemblyName);
            }

            return null;
        }

        /// <summary>
        /// Holds every full name the handler has already seen, so each one reaches ResolveAssembly
        /// at most once.
        /// </summary>
        private static readonly Collections.Concurrent.ConcurrentHashSet<string> resolvedAssemblies = new();
        /// <summary>
        /// Keyed by simple assembly name; the value is the full name to load instead.
        /// </summary>
        private static IDictionary<string, AssemblyName> assemblyMapping = new Dictionary<string, AssemblyName>();
    }
}
