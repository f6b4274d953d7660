/*
 * Carries the current user, fixed roles and global permissions that a permission provider reads,
 * rejecting null for any of them. Anonymous builds a fresh instance on each read, with no roles or
 * permissions and a user taken from the process environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Security.Internal
{
    public sealed class PermissionProviderConfiguration
    {
        public PermissionProviderConfiguration(UserInformation currentUser, ICollection<FixedSystemRole> fixedSystemRoles, ICollection<Enum> globalPermissions)
        {
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
            FixedSystemRoles = fixedSystemRoles ?? throw new ArgumentNullException(nameof(fixedSystemRoles));
            GlobalPermissions = globalPermissions ?? throw new ArgumentNullException(nameof(globalPermissions));
        }

        public UserInformation CurrentUser { get; internal set; }
        public ICollection<FixedSystemRole> FixedSystemRoles { get; internal set; }
        public ICollection<Enum> GlobalPermissions { get; internal set; }
        public static PermissionProviderConfiguration Anonymous => CreateAnonymous();
        private static PermissionProviderConfiguration CreateAnonymous() => new PermissionProviderConfiguration(CreateUserInformation<UserInformation>(), Array.Empty<FixedSystemRole>(), Array.Empty<Enum>());
        public static TUserInformation CreateUserInformation<TUserInformation>() where TUserInformation : UserInformation
        {
            string userName = Environment.UserName;
            string userFullName = Diagnostics.EnvironmentHelper.UserFullName;
            // Full name and principal name fall back to the plain user name because the
            // UserInformation constructor throws on null or empty values.
            if (userFullName.IsNullOrEmpty()) { userFullName = userName; }
            string userPrincipalName = Diagnostics.EnvironmentHelper.UserPrincipalName;
            if (userPrincipalName.IsNullOrEmpty()) { userPrincipalName = userName; }
            var emailAddress = string.Empty;
            // Reflection calls the type's first public constructor with id 0, the three names and
            // an empty email, so that constructor must accept these five values in this order.
            var constructor = typeof(TUserInformation).GetConstructors().First();
            return (TUserInformation)constructor.Invoke(new object[] { 0, userName, userFullName, userPrincipalName, emailAddress });
        }
    }
}
