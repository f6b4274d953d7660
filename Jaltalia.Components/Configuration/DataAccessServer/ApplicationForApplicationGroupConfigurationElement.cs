/*
 * One application listed inside a group, identified only by its base name.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    public sealed class ApplicationForApplicationGroupConfigurationElement : JaltaliaConfigurationElementBase
    {
    }
}
