using System.Configuration;

namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// Logon domain configuration element. Lists a name, a provider type and a navigatable list
	/// of logon servers.
	/// </summary>
	public sealed class LogonDomainConfigurationElement : JaltaliaConfigurationElementBase
	{
		private const string sLogonServers = "logonServers";
		private const string sProviderType = "providerType";

		/// <summary>
		/// Provider type that will be used for authentication. Usually this will be an
		/// Active Directory provider or an LDAP provider.
		/// </summary>
		[ConfigurationProperty(sProviderType, IsRequired = true)]
		public string ProviderType
		{
			get { return (string)this[sProviderType]; }
			set { this[sProviderType] = value; }
		}

		/// <summary>
		/// A list of logon server addresses.
		/// </summary>
		[ConfigurationProperty(sLogonServers, IsRequired = true)]
		public LogonServerConfigurationElementCollection LogonServers
		{
			get { return (LogonServerConfigurationElementCollection)this[sLogonServers]; }
		}
	}
}
