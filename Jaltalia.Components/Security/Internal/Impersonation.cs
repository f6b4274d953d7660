using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using Microsoft.Win32;
using Jaltalia.Internal;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Provides an impersonation mechanism that allows to perform actions regarding
    /// the specified Microsoft Windows user account.
    /// </summary>
    public sealed class Impersonation : IDisposable
    {
        /// <summary>
        /// Gets a <see cref="Boolean"/> value that indicates whether or not the current user has local
        /// administrative privileges.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the current user has local administrative privileges; otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// This method returns <see langword="false"/> on platforms other than Windows (i.e. Unix or Mac OS X).
        /// </remarks>
        public static Boolean IsCurrentUserAdmin()
        {
            // WindowsIdentity works only on Windows, so other platforms return false before
            // touching it.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) { return false; }
            using (var identity = WindowsIdentity.GetCurrent())
            {
                // Under UAC a process that is not elevated gets false here, even for a member of
                // Administrators.
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
        /// <summary>
        /// Gets whether or not the User Account Control (UAC) of Microsoft Windows operating system is enabled.
        /// </summary>
        /// <returns>
        /// <see langword="true"/> if the User Account Control (UAC) of Microsoft Windows operating system is enabled;
        /// otherwise <see langword="false"/>.
        /// </returns>
        /// <remarks>
        /// Administrative access (i.e. running an application with "Run as administrator") is disabled when the User
        /// Account Control (UAC) is disabled. If the User Account Control is disabled, impersonation to administrative
        /// user results in "Access denied" or superfluous administrative access.
        /// </remarks>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/aa511445.aspx">User Account Control Group Policy and registry key settings</seealso>
        public static Boolean IsLimitedUserAccountEnabled()
        {
            // A missing key gives null here. A missing key, a missing value, or a value that is
            // not a DWORD all count as 0, meaning UAC is disabled.
            var policyKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System");
            var enableLUA = (policyKey?.GetValue("EnableLUA") as Int32?).GetValueOrDefault();
            return (enableLUA != 0);
        }
        /// <summary>
        /// Executes the specified function under impersonation of the specified user account and throw
        /// an <see cref="UnauthorizedAccessException"/> exception when the specified account does not have an
        /// administrative privileges.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the return value of <paramref name="function"/> function.
        /// </typeparam>
        /// <param name="domain">
        /// The name of the domain.
        /// </param>
        /// <param name="userName">
        /// The name of the user account to log in.
        /// </param>
        /// <param name="password">
        /// The password for the <paramref name="userName"/> account.
        /// </param>
        /// <param name="logonType">
        /// <see cref="LogonType"/> value that indicates the type of logon operation to perform.
        /// </param>
        /// <param name="function">
        /// <see cref="Func{TResult}"/> function to execute.
        /// </param>
        /// <returns>
        /// The return value of <paramref name="function"/> function.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="domain"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="userName"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="password"/> is <see langword="null"/>.
        /// 
        /// Or
        /// 
        /// <paramref name="function"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="SecurityException">
        /// Insufficient security permission for impersonation.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// The <paramref name="userName"/> could not logon.
        /// 
        /// Or
        /// 
        /// <paramref name="userName"/> does not have administrative privileges.
        /// </exception>
        public static T ExecuteAsAdmin<T>(
            string domain, string userName, SecureString password, LogonType logonType, Func<T> function)
        {
            // Arguments are validated before any logon is attempted.
            ValidateParameters(domain, userName, password);
            if (function == null) { throw new ArgumentNullException(nameof(function)); }
            // Disposing reverts the thread's identity even when the role check or the function
            // throws.
            using (new Impersonation(domain, userName, password, logonType))
            {
                // Passing true returns the impersonated token, which is present here because
                // impersonation is active.
                using (var identity = WindowsIdentity.GetCurrent(ifImpersonating: true))
                {
                    // The function runs only after the role check passes, and it still runs under
                    // the impersonated identity.
                    if (!new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator)) { throw new UnauthorizedAccessException(); }
                    return function();
                }
            }
        }
        /// <summary>
        /// Verifies under impersonation of the specified user account that the account is a member of the
        /// specified group and throws an <see cref="UnauthorizedAccessException"/> exception when it is not.
        /// </summary>
        /// <param name="userDomain">
        /// The name of the domain.
        /// </param>
        /// <param name="userName">
        /// The name of the user account to log in.
        /// </param>
        /// <param name="password">
        /// The password for the <paramref name="userName"/> account.
        /// </param>
        /// <param name="logonType">
        /// <see cref="LogonType"/> value that indicates the type of logon operation to perform.
        /// </param>
        /// <param name="groupDomain">
        /// The name of the group's domain.
        /// </param>
        /// <param name="groupName">
        /// The name of the group to match against the user.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="userDomain"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="userName"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="password"/> is <see langword="null"/>.
        /// 
        /// Or
        /// 
        /// <paramref name="groupDomain"/> is <see langword="null"/> or empty.
        /// 
        /// Or
        /// 
        /// <paramref name="groupName"/> is <see langword="null"/> or empty.
        /// </exception>
        /// <exception cref="SecurityException">
        /// Insufficient security permission for impersonation.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// The <paramref name="userName"/> could not logon.
        /// 
        /// Or
        /// 
        /// <paramref name="userName"/> is not a member of the specified group.
        /// </exception>
        public static void EnsureUserIsMemberOfGroup(
            string userDomain, string userName, SecureString password, LogonType logonType,
            string groupDomain, string groupName)
        {
            ValidateParameters(userDomain, userName, password);
            if (groupDomain.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(groupDomain)); }
            if (groupName.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(groupName)); }
            using (new Impersonation(userDomain, userName, password, logonType))
            {
                using (var identity = WindowsIdentity.GetCurrent(ifImpersonating: true))
                {
                    // The group is qualified as domain followed by a backslash and the group name:
                    // "BUILTIN" and "Users" give "BUILTIN\Users".
                    String qualifiedGroupName = groupDomain + "\\" + groupName;
                    if (!new WindowsPrincipal(identity).IsInRole(qualifiedGroupName)) { throw new UnauthorizedAccessException(); }
                }
            }
        }

        /// <summary>
        /// Domain and user name must be non-empty, but an empty password is accepted; only null is
        /// rejected.
        /// </summary>
        private static void ValidateParameters(string domain, string userName, SecureString password)
        {
            if (domain.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(domain)); }
            if (userName.IsNullOrEmpty()) { throw new ArgumentNullException(nameof(userName)); }
            if (password == null) { throw new ArgumentNullException(nameof(password)); }
        }
        private readonly SafeTokenHandle handle;
        private readonly WindowsImpersonationContext context;
        /// <exception cref="SecurityException">
        /// Insufficient security permission for the impersonation.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// The user name could not logon. This occurs usually when the credentials are wrong.
        /// </exception>
        private Impersonation(string domain, string username, SecureString password, LogonType logonType)
        {
            // The password exists in unmanaged memory only for the LogonUser call. The finally
            // block zeroes and frees it whatever the outcome of the logon.
            var passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(password);
            global::System.IntPtr tokenHandle;
            try
            {
                // User name comes before domain in this call. The LogonType member is passed as
                // its underlying integer, so that integer is the value the native call receives.
                if (!NativeMethods.LogonUser(username, domain, passwordPtr, (Int32)logonType, 0, out tokenHandle))
                {
                    // On failure, any token returned is closed here, because the SafeTokenHandle
                    // that would own it is created only after success.
                    if (tokenHandle != IntPtr.Zero) { NativeMethods.CloseHandle(tokenHandle); }
                    throw new UnauthorizedAccessException();
                }
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);
            }
            // From here the SafeTokenHandle owns the token, and Dispose releases it.
            this.handle = new SafeTokenHandle(tokenHandle);

            // Impersonation applies to the current thread until Dispose. Dispose undoes this
            // context first and closes the token afterwards.
            context = WindowsIdentity.Impersonate(handle.DangerousGetHandle());
        }
        /// <summary>
        /// Undoes the impersonation of the specified user account.
        /// </summary>
        public void Dispose()
        {
            // Undo impersonation.
            context.Dispose();

            // Release logged-on user token.
            handle.Dispose();
        }
    }
}
