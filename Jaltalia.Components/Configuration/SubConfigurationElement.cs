/*
 * Named entries listing sub-configuration file paths, and their collection keyed by name.
 */
namespace Jaltalia.Configuration
{
    public sealed class SubConfigurationElement : JaltaliaConfigurationElementBase { }
    public sealed class SubConfigurationElementCollection : JaltaliaConfigurationElementCollection<SubConfigurationElement> { }
}
