/*
 * Typed configuration collection of deployment dependency elements, adding no members of its own.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
	public sealed class DeploymentDependencyConfigurationElementCollection : JaltaliaConfigurationElementCollection<DeploymentDependencyConfigurationElement>
	{
	}
}
