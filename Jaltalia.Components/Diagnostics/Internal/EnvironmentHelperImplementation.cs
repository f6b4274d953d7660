/*
 * Answers questions about the running process, user, machine, network and operating system. Most
 * values are computed on first access and then cached. Debugger, design mode, domain membership,
 * profiler, unit test and OS results sit in static fields shared by every instance. Names and
 * addresses are cached per instance. Setting MainAssembly clears the cached application name and
 * root namespace so they are derived again from the new assembly. RemoteIpAddress tries the WCF
 * context, then the ASP.NET host context, then LocalIpAddress, and IsTrustedClient feeds that
 * address into IsTrustedIp.
 */
namespace Jaltalia.Diagnostics.Internal
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.Remoting.Messaging;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Text.RegularExpressions;
    using ComponentModel;
    using Configuration;
    using Internal;
    using Reflection;
    using static Jaltalia.Internal.NativeMethods;
    using static OperatingSystemName;
    using static System.Console;
    using static System.Environment;
    using static System.StringComparison;

    internal sealed class EnvironmentHelperImplementation : IEnvironmentHelper
    {
        /// <summary>
        /// Lazy so the log object is only built when a warning or debug line is actually written.
        /// </summary>
        private static readonly Lazy<JaltaliaLog> logger = new Lazy<JaltaliaLog>(() => new JaltaliaLog(typeof(EnvironmentHelperImplementation)));
        /// <summary>
        /// Null means not yet computed. Because these are static, the first instance to compute a
        /// value fixes it for all instances in the AppDomain.
        /// </summary>
        private static bool? isDebuggerPresent, isDesignMode, isUserDomainMember, isMachineDomainMember, isProfilerAttached, isUnitTestRunning;
        private static OperatingSystemName? operatingSystem;
        private static string operatingSystemFullName;
        /// <summary>
        /// The initializer walks the stack during construction, so the result reflects the call
        /// chain that created this instance. The MainAssembly getter repeats the walk only if this
        /// is null.
        /// </summary>
        private Assembly mainAssembly = GetMainAssembly();
        private string applicationName, rootNamespace;
        private string localIpAddress, machineDomainName, fullMachineName, userFullName, userPrincipalName;

        // ReSharper disable once AssignNullToNotNullAttribute
        public bool IsCitrixSession { get; } = IsCitrixSessionCore(GetEnvironmentVariable("SESSIONNAME"));

        public bool IsDesignMode
        {
            // Design mode means the process is named "devenv". The internal setter overrides the
            // detected value, and because the field is static the override applies to every
            // instance.
            get => isDesignMode ?? (isDesignMode = ProcessName == "devenv").Value;
            internal set => isDesignMode = value;
        }

        /// <summary>
        /// The Process object is disposed as soon as its name has been read.
        /// </summary>
        private static string ProcessName { get { using (Process process = Process.GetCurrentProcess()) return process.ProcessName; } }

        public bool IsRuntimeMode => !IsDesignMode;

        public bool IsDebuggerPresent => isDebuggerPresent ?? (isDebuggerPresent = Debugger.IsAttached).Value;

        public bool IsProfilerAttached
        {
            get
            {
                if (isProfilerAttached == null)
                {
                    // True only when COR_ENABLE_PROFILING parses as a non-zero integer and
                    // COR_PROFILER is non-empty. For example "1" plus any profiler id gives true,
                    // while "0" or a non-numeric value gives false.
                    isProfilerAttached = int.TryParse(GetEnvironmentVariable("COR_ENABLE_PROFILING"), out var profilerAttached)
                                       && profilerAttached != 0
                                       && !GetEnvironmentVariable("COR_PROFILER").IsNullOrEmpty();
                    // Second chance: the process counts as profiled when its parent can be
                    // obtained and the parent's name starts with "dotTrace" (ordinal, so
                    // case-sensitive).
                    if (!isProfilerAttached.Value)
                        using (var currentProcess = Process.GetCurrentProcess())
                        {
                            isProfilerAttached = currentProcess.TryGetParent(out var parentProcess) && !parentProcess.ProcessName.IsNullOrEmpty() && parentProcess.ProcessName.StartsWith("dotTrace", Ordinal);
                            // The parent may be null when it could not be obtained, hence the
                            // conditional dispose.
                            parentProcess?.Dispose();
                        }
                }
                return isProfilerAttached.Value;
            }
        }

        public bool IsUnitTestRunning
        {
            get
            {
                if (isUnitTestRunning == null)
                {
                    // Only assemblies already loaded at the first call are seen. A test framework
                    // loaded later does not change the cached answer.
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetName().Name)
                                              .Where(name => name != null)
                                              .ToSet();
                    isUnitTestRunning = assemblies.Contains("Microsoft.VisualStudio.QualityTools.UnitTestFramework") || assemblies.Contains("Microsoft.VisualStudio.TestPlatform.MSTest.TestAdapter");
                }
                return isUnitTestRunning.Value;
            }
        }

        public string ApplicationName
        {
            // Assigning null through the setter makes the next read derive the name again.
            get => applicationName ?? (applicationName = GetApplicationName());
            set => applicationName = value;
        }

        private string GetApplicationName()
        {
            // In design mode the main assembly is not consulted at all.
            if (IsDesignMode) return "devenv";
            // The manifest module's scope name is the file name, e.g. "MyApp.exe" gives "MyApp".
            var name = Path.GetFileNameWithoutExtension(MainAssembly.ManifestModule.ScopeName);
            // Resolving to this library itself means no caller assembly was found, which is
            // reported as an error rather than used as a name.
            if (name == "Jaltalia.Components") throw new InvalidOperationException(JaltaliaErrors.InvalidApplicationName);
            return name;
        }

        public Assembly MainAssembly
        {
            get => mainAssembly ?? (mainAssembly = GetMainAssembly());
            set
            {
                // Clearing both caches forces ApplicationName and RootNamespace to be rebuilt from
                // the new assembly on their next read.
                mainAssembly = value;
                applicationName = null;
                rootNamespace = null;
            }
        }

        private static Assembly GetMainAssembly()
        {
            // Starts at the outermost frame (FrameCount - 1) and moves inward until an assembly is
            // not ignorable. For example, with framework thread-start frames outermost and then
            // MyApp.Program.Main, the result is MyApp. The loop stops before frame 0 and then
            // keeps the last inspected assembly. Assembly.GetEntryAssembly is used only when that
            // assembly is null.
            var stackTrace = new StackTrace();
            var frameCounter = stackTrace.FrameCount - 1;
            var mainAssembly = stackTrace.GetFrame(frameCounter)?.GetMethod()?.Module.Assembly;
            while (CanIgnore(mainAssembly))
            {
                if (--frameCounter <= 0) break;
                mainAssembly = stackTrace.GetFrame(frameCounter)?.GetMethod()?.Module.Assembly;
            }
            return mainAssembly ?? Assembly.GetEntryAssembly();
        }

        /// <summary>
        /// Skips null, GAC-loaded, Microsoft, "App_Web"-prefixed and this library's own assemblies.
        /// </summary>
        private static bool CanIgnore(Assembly assembly) =>
            assembly == null ||
            assembly.GlobalAssemblyCache ||
            assembly.IsMicrosoftAssembly() ||
            assembly.FullName.StartsWith("App_Web", Ordinal) ||
            assembly.GetName().Name == "Jaltalia.Components";

        public string RootNamespace
        {
            get
            {
                if (rootNamespace == null)
                {
                    // Takes the first namespaced type in GetTypes order and keeps the segment
                    // before the first dot, e.g. "Shop.Billing.Ui" gives "Shop". With no
                    // namespaced type it falls back to ApplicationName.
                    var type = MainAssembly.GetTypes().FirstOrDefault(t => !t.Namespace.IsNullOrEmpty());
                    rootNamespace = type == null ? ApplicationName : type.Namespace.Split('.')[0];
                }
                return rootNamespace;
            }
            set => rootNamespace = value;
        }

        /// <summary>
        /// Compares the user's domain with the machine name ignoring case. Equal means not a domain
        /// member.
        /// </summary>
        public bool IsUserDomainMember => (isUserDomainMember ?? (isUserDomainMember = !UserDomainName.Equals(MachineName, OrdinalIgnoreCase))).Value;

        /// <summary>
        /// MachineDomainName falls back to MachineName, so a machine without a domain yields false.
        /// This comparison is case-sensitive.
        /// </summary>
        public bool IsMachineDomainMember => (isMachineDomainMember ?? (isMachineDomainMember = MachineDomainName != MachineName)).Value;

        public string UserFullName => userFullName ?? (userFullName = GetUserName(ExtendedNameFormat.NameDisplay));

        /// <summary>
        /// Lower-cased after retrieval. When the Windows lookup fails, this is the lower-cased
        /// Environment.UserName.
        /// </summary>
        public string UserPrincipalName => userPrincipalName ?? (userPrincipalName = GetUserName(ExtendedNameFormat.NameUserPrincipal).ToLowerInvariant());

        /// <summary>
        /// On Windows calls GetUserNameEx with a 1024-character buffer; a non-zero return with text
        /// counts as success. When the result contains a backslash, only the part before the first
        /// one is kept, e.g. "A\B" gives "A". Otherwise, or on other platforms,
        /// Environment.UserName is returned.
        /// </summary>
        private static string GetUserName(ExtendedNameFormat nameFormat)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var name = new StringBuilder(1024);
                var nameSize = name.Capacity;
                if (GetUserNameEx((int)nameFormat, name, ref nameSize) != 0 && name.Length > 0)
                    return name.ToString().Split('\\')[0];
            }
            return UserName;
        }

        public string LocalIpAddress
        {
            get
            {
                if (localIpAddress == null)
                {
                    try
                    {
                        // Default ranking treats every address as equally preferred.
                        Func<string, int> getPreferredOrder = _ => 1;
                        var preferredOrderMask = ConfigurationHelper.Get("preferredLocalIpMask");
                        if (!preferredOrderMask.IsNullOrEmpty())
                        {
                            var regex = new Regex(preferredOrderMask, RegexOptions.Compiled);
                            getPreferredOrder = ip => !regex.IsMatch(ip) ? 1 : 0;
                        }

                        localIpAddress = Dns.GetHostEntry(Dns.GetHostName())
                                            .AddressList
                                            .Select(address => (address.AddressFamily, ip: address.ToString()))
                                            .OrderBy(address => address.AddressFamily == AddressFamily.InterNetwork ? 0 : 1)
                                            .ThenBy(address => getPreferredOrder(address.ip))
                                            .ThenBy(address => address.ip)
                                            .Select(address => address.ip)
                                            .First();
                    }
                    catch (Exception exception) when (!exception.IsFatal())
                    {
                        logger.Value.Warn(JaltaliaErrors.UnableToFindOutLocalIp, exception);
                        // An empty address list (First throws), an invalid regex or a DNS failure
                        // lands here. The loopback fallback is cached, so later reads do not
                        // retry.
                        localIpAddress = "127.0.0.1";
                    }
                }
                return localIpAddress;
            }
        }

        /// <summary>
        /// Not cached: every read re-inspects the current call context.
        /// </summary>
        public string RemoteIpAddress
        {
            get
            {
                // Try WCF
                if (OperationContext.Current != null)
                {
                    // Any other property type becomes null through the cast, and the local address
                    // is returned instead.
                    var remoteEndpoint = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
                    logger.Value.DebugFormat("Wcf-Client-IP: {0}", remoteEndpoint?.Address);
                    return remoteEndpoint?.Address ?? LocalIpAddress;
                }

                // Try ASP.NET
                if (CallContext.HostContext != null)
                {
                    // Request, UserHostAddress and ServerVariables are read by property name.
                    // UserHostAddress wins, and the forwarded-for header is only used when it is
                    // null. If both are empty, control falls through to the local address.
                    var httpRequest = CallContext.HostContext.GetPropertyValueOrDefault<object>("Request");
                    var ip = httpRequest?.GetPropertyValueOrDefault<string>("UserHostAddress")
                          ?? (httpRequest?.GetPropertyValueOrDefault<NameValueCollection>("ServerVariables")?["HTTP_X_FORWARDED_FOR"]);
                    if (!ip.IsNullOrEmpty())
                    {
                        logger.Value.Debug("ASP.NET-Client-IP: " + ip);
                        return ip;
                    }
                }

                // Local
                return LocalIpAddress;
            }
        }

        public bool IsTrustedClient
        {
            get
            {
                // An attached debugger makes every client trusted, without looking at the address.
                if (IsDebuggerPresent) return true;

                var ip = RemoteIpAddress;
                return ip != null && this.IsTrustedIp(ip);
            }
        }

        public bool IsTrustedIp(string ip)
        {
            // Empty strings are rejected with the same exception as null.
            if (ip.IsNullOrEmpty()) throw new ArgumentNullException(nameof(ip));
            if (logger.Value.IsInfoEnabled) logger.Value.Info("IsTrustedIp(): " + ip);
            return ip.StartsWith("10.", Ordinal) ||
                   (ip.StartsWith("172.", Ordinal) && IsPrivate172(ip));
        }

        private static bool IsPrivate172(string ip)
        {
            var parts = ip.Split('.');
            // NumberStyles.None rejects signs and whitespace, so a malformed second octet simply
            // yields false.
            return parts.Length > 1
                   && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var second)
                   && second >= 16 && second <= 31;
        }

        public string MachineDomainName
        {
            get
            {
                if (machineDomainName == null)
                    try
                    {
                        // An empty DNS domain or a NetworkInformationException both fall back to
                        // the plain machine name.
                        var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                        machineDomainName = ipGlobalProperties.IsNullOrEmpty() ? MachineName : ipGlobalProperties;
                    }
                    catch (NetworkInformationException)
                    {
                        machineDomainName = MachineName;
                    }
                return machineDomainName;
            }
        }

        public string FullMachineName
        {
            get
            {
                if (fullMachineName == null)
                {
                    var name = MachineName;
                    // Example: machine "PC1" in domain "corp.local" gives "PC1.corp.local";
                    // without a domain it stays "PC1".
                    if (name != this.MachineDomainName) name += "." + this.MachineDomainName;
                    fullMachineName = name;
                }
                return fullMachineName;
            }
        }

        /// <summary>
        /// Tries "&lt;temp&gt;\&lt;ApplicationName&gt;&lt;n&gt;&lt;extension&gt;" for n = 1 to 100,
        /// deleting any existing file. The extension must bring its own dot, e.g. ".csv" gives
        /// "MyApp1.csv". An IOException on delete moves on to the next n, while other exceptions
        /// propagate. The file itself is not created.
        /// </summary>
        public string GetFilenameForExport(string extension)
        {
            var applicationName = Path.Combine(Path.GetTempPath(), this.ApplicationName);

            string filename = null;
            for (var counter = 1; filename == null && counter <= 100; counter++)
            {
                filename = applicationName + counter.ToString(CultureInfo.InvariantCulture) + extension;
                if (File.Exists(filename))
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (IOException)
                    {
                        filename = null;
                    }
            }

            if (filename == null) throw new IOException(JaltaliaErrors.CouldNotCreateTempFileNameForExport);
            return filename;
        }

        public DateTime Now => DateTime.Now;

        public Guid NewGuid(bool isSequential) => isSequential ? Jaltalia.Internal.GuidGenerator.SequentialGuid() : Guid.NewGuid();

        /// <summary>
        /// Cached in a static field after the first platform check.
        /// </summary>
        public OperatingSystemName OperatingSystem => operatingSystem ?? (OperatingSystemName)(operatingSystem = GetOperatingSystem());

        private static OperatingSystemName GetOperatingSystem()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return Windows;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux)) return Linux;
            return Unknown;
        }

        /// <summary>
        /// The cache test is IsNullOrEmpty, so an empty name is recomputed on each read.
        /// </summary>
        public string OperatingSystemFullName => operatingSystemFullName.IsNullOrEmpty() ? (operatingSystemFullName = this.GetOperatingSystemFullName()) : operatingSystemFullName;

        private string GetOperatingSystemFullName()
        {
            // Unknown platforms report the raw version string. Known ones use the enum's localized
            // text, plus " - " and the service pack when one is reported.
            if (OperatingSystem == Unknown)
                return OSVersion.VersionString;
            return !OSVersion.ServicePack.IsNullOrEmpty()
                       ? LocalizedEnumConverter<OperatingSystemName>.Current.ValueDictionary[this.OperatingSystem] + " - " + OSVersion.ServicePack
                       : LocalizedEnumConverter<OperatingSystemName>.Current.ValueDictionary[this.OperatingSystem];
        }

        /// <summary>
        /// Queries the given domain's directory and returns null when the user is not found.
        /// Connection failures are not caught here.
        /// </summary>
        public string GetPrincipalNameForUser(string userName, string domainName)
        {
            using (var principalContext = new System.DirectoryServices.AccountManagement.PrincipalContext(System.DirectoryServices.AccountManagement.ContextType.Domain, domainName))
            using (var userPrincipal = System.DirectoryServices.AccountManagement.UserPrincipal.FindByIdentity(principalContext, userName))
                return userPrincipal?.UserPrincipalName;
        }

        /// <summary>
        /// Evaluated once per instance at construction from SESSIONNAME. Only values starting with
        /// "ICA-" (case-sensitive) count.
        /// </summary>
        internal static bool IsCitrixSessionCore(string sessionName) => !sessionName.IsNullOrEmpty() && sessionName.StartsWith("ICA-", Ordinal);

        public int CurrentProcessId { get { using (Process currentProcess = Process.GetCurrentProcess()) return currentProcess.Id; } }
    }
}
