/*
 * Exposes process, user, machine, network and clock information through static members that
 * forward to one replaceable IEnvironmentHelper held in Instance. Each member reads Instance at
 * call time, so a replacement takes effect for every later call, including derived members such as
 * Today, IsRuntimeMode and NewGuidString. CollectGarbage and KeepAlive are the exceptions and call
 * the GC directly.
 */
using System;
using System.Globalization;
using System.Reflection;
using Jaltalia.Diagnostics.Internal;

namespace Jaltalia.Diagnostics
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Defaults to EnvironmentHelperImplementation; only code with internal access can replace
        /// it.
        /// </summary>
        internal static IEnvironmentHelper Instance { get; set; } = new EnvironmentHelperImplementation();

        public static bool IsDesignMode => Instance.IsDesignMode;

        public static bool IsRuntimeMode => !IsDesignMode;

        public static bool IsDebuggerPresent => Instance.IsDebuggerPresent;

        public static bool IsProfilerAttached => Instance.IsProfilerAttached;

        public static bool IsUnitTestRunning => Instance.IsUnitTestRunning;

        public static string ApplicationName
        {
            get => Instance.ApplicationName;
            set => Instance.ApplicationName = value;
        }

        public static Assembly MainAssembly
        {
            get => Instance.MainAssembly;
            set => Instance.MainAssembly = value;
        }

        public static string RootNamespace
        {
            get => Instance.RootNamespace;
            set => Instance.RootNamespace = value;
        }

        public static bool IsUserDomainMember => Instance.IsUserDomainMember;

        public static bool IsMachineDomainMember => Instance.IsMachineDomainMember;

        public static string UserFullName => Instance.UserFullName;

        public static string UserPrincipalName => Instance.UserPrincipalName;

        public static string LocalIpAddress => Instance.LocalIpAddress;

        public static string RemoteIpAddress => Instance.RemoteIpAddress;

        public static bool IsTrustedClient => Instance.IsTrustedClient;

        public static bool IsTrustedIp(string ip) => Instance.IsTrustedIp(ip);

        public static string FullMachineName => Instance.FullMachineName;

        public static string MachineDomainName => Instance.MachineDomainName;

        public static string GetFilenameForExport(string extension) => Instance.GetFilenameForExport(extension);

        public static DateTime Now => Instance.Now;

        /// <summary>
        /// Built from Now rather than DateTime.Today, so it follows whatever clock Instance
        /// supplies; a Now of 14:30 gives midnight of the same day.
        /// </summary>
        public static DateTime Today => Now.Date;

        public static Guid NewGuid(bool isSequential) => Instance.NewGuid(isSequential);

        public static string NewGuidString(bool isSequential = true)
        {
            // The "N" format gives 32 hexadecimal digits with no hyphens or braces. isSequential
            // defaults to true here, while NewGuid requires it.
            return NewGuid(isSequential).ToString("N", CultureInfo.InvariantCulture);
        }

        public static OperatingSystemName OperatingSystem => Instance.OperatingSystem;

        public static string OperatingSystemFullName => Instance.OperatingSystemFullName;

        public static bool IsCitrixSession => Instance.IsCitrixSession;

        public static string GetPrincipalNameForUser(string userName, string domainName) => Instance.GetPrincipalNameForUser(userName, domainName);

        /// <summary>
        /// Instructs the garbage collector to collect all unused memory. This method triggers the garbage collector 3 times.
        /// </summary>
        public static void CollectGarbage()
        {
            // Skipped once the runtime has begun shutting down.
            if (Environment.HasShutdownStarted)
            {
                return;
            }

            GC.Collect();
            // Waiting for finalizers between collections lets objects released by those finalizers
            // be reclaimed by the next Collect.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Keeps value reachable up to this call in the caller.
        /// </summary>
        public static void KeepAlive(object value) => GC.KeepAlive(value);

        public static int CurrentProcessId => Instance.CurrentProcessId;
    }
}
