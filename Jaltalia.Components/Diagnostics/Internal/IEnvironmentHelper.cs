/*
 * Puts the runtime environment behind one interface: detection of design mode, debugger, profiler
 * and unit tests; user and machine identity; local and remote IP addresses; the clock and GUID
 * creation; and the operating system and process id. Code that reads Now and NewGuid through it
 * depends on the implementation rather than on the system directly. Only ApplicationName,
 * MainAssembly and RootNamespace can be set; all other members are read-only.
 */
using System.Reflection;

namespace Jaltalia.Diagnostics.Internal
{
    public interface IEnvironmentHelper
    {
        bool IsDesignMode { get; }
        bool IsDebuggerPresent { get; }
        bool IsProfilerAttached { get; }
        bool IsUnitTestRunning { get; }
        string ApplicationName { get; set; }
        Assembly MainAssembly { get; set; }
        string RootNamespace { get; set; }
        bool IsUserDomainMember { get; }
        bool IsMachineDomainMember { get; }
        string UserFullName { get; }
        string UserPrincipalName { get; }
        string LocalIpAddress { get; }
        /// <summary>
        /// Will be null or empty if this environment cannot determine the 
        /// remote (caller's) IP address.
        /// </summary>
        string RemoteIpAddress { get; }
        bool IsTrustedClient { get; }
        bool IsTrustedIp(string ip);
        string FullMachineName { get; }
        string MachineDomainName { get; }
        string GetFilenameForExport(string extension);

        System.DateTime Now { get; }

        System.Guid NewGuid(bool isSequential);

        /// <summary>
        /// Whether Linux, Windows etc.
        /// </summary>
        OperatingSystemName OperatingSystem { get; }

        string OperatingSystemFullName { get; }

        bool IsCitrixSession { get; }

        string GetPrincipalNameForUser(string userName, string domainName);

        int CurrentProcessId { get; }
    }
}
