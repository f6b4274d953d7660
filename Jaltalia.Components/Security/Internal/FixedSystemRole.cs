/*
 * Built-in system roles numbered from zero, so default(FixedSystemRole) is User.
 */
namespace Jaltalia.Security.Internal
{
    public enum FixedSystemRole
    {
        User = 0,
        Administrator = 1,
        ReadOnlySuperUser = 2,
        Anonymous = 3,
        Service = 4,
    }
}
