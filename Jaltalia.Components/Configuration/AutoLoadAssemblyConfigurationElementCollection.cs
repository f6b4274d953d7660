/*
 * A typed collection of auto-load assembly elements that relies wholly on the generic base
 * collection.
 */
namespace Jaltalia.Configuration
{
	public sealed class AutoLoadAssemblyConfigurationElementCollection : JaltaliaConfigurationElementCollection<AutoLoadAssemblyConfigurationElement>
	{
	}
}
