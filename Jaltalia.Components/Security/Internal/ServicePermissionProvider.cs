/*
 * Permission provider for service processes. Its configuration grants the Anonymous and Service
 * fixed roles with the anonymous global permissions, and it answers every entity permission check
 * with true. ServiceUserInformation passes its principal names through GetValue.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Jaltalia.Security.Internal;

public sealed class ServicePermissionProvider : PermissionProviderBase
{
    public ServicePermissionProvider()
        : base(CreateConfiguration())
    {
    }

    private static PermissionProviderConfiguration CreateConfiguration()
    {
        ICollection<FixedSystemRole> globalRoles =
        [
            FixedSystemRole.Anonymous,
            FixedSystemRole.Service
        ];

        return new PermissionProviderConfiguration(
            currentUser: PermissionProviderConfiguration.CreateUserInformation<ServiceUserInformation>(),
            fixedSystemRoles: globalRoles,
            globalPermissions: PermissionProviderConfiguration.Anonymous.GlobalPermissions
            );
    }

    protected override bool HasEntityPermissionCore<TParameter>(Type entityType, EntityPermission permission, out ICollection<string>? allowedProperties, [MaybeNull] TParameter parameter)
    {
        // Every entity type, permission and parameter is allowed, and allowedProperties is always
        // null.
        allowedProperties = null;
        return true;
    }
}

[UsedImplicitly]
internal sealed partial class ServiceUserInformation(long userId, string userName, string? userFullName, string? userPrincipalName, string? emailAddress)
    : UserInformation(userId, userName, userFullName, userPrincipalName, emailAddress)
{
    /// <summary>
    /// Both principal name properties wrap the base value in GetValue instead of returning it
    /// directly.
    /// </summary>
    public override string UserPrincipalName => GetValue(base.UserPrincipalName);
    public override string UserPrincipalNameWithHost => GetValue(base.UserPrincipalNameWithHost);
}
