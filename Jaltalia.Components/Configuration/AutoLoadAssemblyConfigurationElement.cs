/*
 * A sealed configuration element that adds no members to its base element class.
 */
namespace Jaltalia.Configuration
{
	public sealed class AutoLoadAssemblyConfigurationElement : JaltaliaConfigurationElementBase
	{
	}
}
