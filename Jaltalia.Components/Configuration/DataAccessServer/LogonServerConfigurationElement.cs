namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// LDAP authenticate server configuration. This element only consists of a name.
	/// </summary>
	public sealed class LogonServerConfigurationElement : JaltaliaConfigurationElementBase
	{
	}
}
