/*
 * Stands in for the process-wide environment helper during tests so that code reading
 * EnvironmentHelper.Instance sees chosen values. Construction captures the current instance, fills
 * every property from an argument or, when that is null, from the captured instance, then installs
 * the mock globally. Dispose puts the captured instance back, so the mock belongs in a using block
 * around the code under test. NewGuid and CurrentProcessId are resolved per call rather than
 * snapshotted.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Jaltalia.Diagnostics;
using Jaltalia.Diagnostics.Internal;

namespace Jaltalia.Mocks;

/// <summary>
///  Test effort to get control over EnvironmentHelper's properties.
///  See remarks in EnvironmentHelper class.
/// </summary>
public sealed class EnvironmentHelperMock : IEnvironmentHelper, IDisposable
{
    /// <summary>
    /// Null means no override, so NewGuid asks the captured helper on every call and yields a fresh
    /// Guid each time; a set value is returned on every call.
    /// </summary>
    private readonly Guid? newGuid;
    private readonly int? currentProcessId;
    /// <summary>
    /// Runs before the constructor body, so it holds whatever Instance is at that moment, possibly
    /// another mock; nested mocks must be disposed innermost first to restore the right one.
    /// </summary>
    private readonly IEnvironmentHelper real = EnvironmentHelper.Instance;

    /// <summary>
    /// Properties should be initialized to the real value by default.
    /// </summary>
    public EnvironmentHelperMock(
        bool? isDesignMode = null,
        bool? isDebuggerPresent = null,
        bool? isProfilerAttached = null,
        string? applicationName = null,
        Assembly? mainAssembly = null,
        string? rootNamespace = null,
        bool? isUserDomainMember = null,
        bool? isMachineDomainMember = null,
        string? userFullName = null,
        string? userPrincipalName = null,
        string? localIpAddress = null,
        string? remoteIpAddress = null,
        bool? isTrustedClient = null,
        string? fullMachineName = null,
        string? machineDomainName = null,
        DateTime? now = null,
        bool? isUnitTestRunning = null,
        Guid? newGuid = null,
        OperatingSystemName? operatingSystem = null,
        string? operatingSystemFullName = null,
        bool? isCitrixSession = null,
        int? currentProcessId = null
    )
    {
        IsDesignMode = isDesignMode ?? real.IsDesignMode;
        IsDebuggerPresent = isDebuggerPresent ?? real.IsDebuggerPresent;
        IsProfilerAttached = isProfilerAttached ?? real.IsProfilerAttached;
        ApplicationName = applicationName ?? real.ApplicationName;
        MainAssembly = mainAssembly ?? real.MainAssembly;
        RootNamespace = rootNamespace ?? real.RootNamespace;
        IsUserDomainMember = isUserDomainMember ?? real.IsUserDomainMember;
        IsMachineDomainMember = isMachineDomainMember ?? real.IsMachineDomainMember;
        UserFullName = userFullName ?? real.UserFullName;
        UserPrincipalName = userPrincipalName ?? real.UserPrincipalName;
        LocalIpAddress = localIpAddress ?? real.LocalIpAddress;
        RemoteIpAddress = remoteIpAddress ?? real.RemoteIpAddress;
        IsTrustedClient = isTrustedClient ?? real.IsTrustedClient;
        FullMachineName = fullMachineName ?? real.FullMachineName;
        MachineDomainName = machineDomainName ?? real.MachineDomainName;
        // Not a constructor parameter: taken once from the captured helper with an empty
        // extension, then returned for any extension unless the setter replaces it.
        GetFilenameForExportResult = real.GetFilenameForExport(string.Empty);
        Now = now ?? real.Now;
        IsUnitTestRunning = isUnitTestRunning ?? real.IsUnitTestRunning;
        this.newGuid = newGuid;
        OperatingSystem = operatingSystem ?? real.OperatingSystem;
        OperatingSystemFullName = operatingSystemFullName ?? real.OperatingSystemFullName;
        IsCitrixSession = isCitrixSession ?? real.IsCitrixSession;
        this.currentProcessId = currentProcessId;

        // Installed only after every getter above has succeeded, so a throwing getter leaves the
        // global instance unchanged.
        EnvironmentHelper.Instance = this;
    }

    #region IEnvironmentHelper members

    public bool IsDesignMode { get; }
    public bool IsDebuggerPresent { get; }
    public bool IsProfilerAttached { get; }
    public bool IsUnitTestRunning { get; }
    public string ApplicationName { get; set; }
    public Assembly MainAssembly { get; set; }
    public string RootNamespace { get; set; }
    public bool IsUserDomainMember { get; }
    public bool IsMachineDomainMember { get; }
    public string UserFullName { get; }
    public string UserPrincipalName { get; }
    public string LocalIpAddress { get; }
    public string RemoteIpAddress { get; }
    public bool IsTrustedClient { get; }

    public bool IsTrustedIpResult { get; set; }
    /// <summary>
    /// The ip argument is ignored; the result is whatever the test assigned, false by default.
    /// </summary>
    public bool IsTrustedIp(string ip)
    {
        return IsTrustedIpResult;
    }


    public string FullMachineName { get; }
    public string MachineDomainName { get; }

    public string GetFilenameForExportResult { get; set; }
    public string GetFilenameForExport(string extension)
    {
        return GetFilenameForExportResult;
    }

    public DateTime Now { get; }
    public Guid NewGuid(bool isSequential)
    {
        // When an override is set, isSequential has no effect.
        return newGuid ?? real.NewGuid(isSequential);
    }

    public OperatingSystemName OperatingSystem { get; }
    public string OperatingSystemFullName { get; }
    public bool IsCitrixSession { get; }

    /// <summary>
    /// True for hours 23 and 0 through 5; for example 22:59 and 06:00 both give false.
    /// </summary>
    public static bool IsNightlyBuild => EnvironmentHelper.Now.Hour is < 6 or >= 23;

    /// <summary>
    /// Ordinal comparison makes the prefix match case-sensitive.
    /// </summary>
    public static bool IsBuildServer => Environment.MachineName.StartsWith("EXAMPLE-W2-BUILD-", StringComparison.Ordinal);

    public string GetPrincipalNameForUser(string userName, string domainName)
    {
        // Both arguments are ignored; every user maps to the one principal name fixed at
        // construction.
        return UserPrincipalName;
    }

    public int CurrentProcessId => currentProcessId ?? real.CurrentProcessId;

    #endregion IEnvironmentHelper members

    public void Dispose()
    {
        // Only reassigns the captured instance, so a second Dispose changes nothing.
        EnvironmentHelper.Instance = real;
    }
}
