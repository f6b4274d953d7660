namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// Collection of <see cref="LogonDomainConfigurationElement" />.
	/// </summary>
	public sealed class LogonDomainConfigurationElementCollection : JaltaliaConfigurationElementCollection<LogonDomainConfigurationElement>
	{
	}
}
