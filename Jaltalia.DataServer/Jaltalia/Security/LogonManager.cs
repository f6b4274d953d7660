/*
 * Validates client logons by forwarding them to a logon provider chosen by domain name. Providers
 * are cached by domain, and GetProviderCore is the factory given for a domain the cache lacks.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Server;
using System;
using System.Configuration;
using System.Linq;

namespace Jaltalia.Security
{
	/// <summary>
	/// Handles logon requests from the client.
	/// </summary>
	internal static class LogonManager
	{
		#region Fields

		private static readonly ICacheDictionary<string, ILogonProvider> providers = new CacheDictionary<string, ILogonProvider>();

		#endregion Fields

		#region Methods

		public static bool IsLogonValid(string domain, string userName, string password)
		{
			return providers.GetValue(domain, GetProviderCore)
				.IsLogonValid(userName, password);
		}

		private static ILogonProvider GetProviderCore(string domain)
		{
			// The first domain with an exactly equal name across all configuration sections is
			// used. An unknown domain throws, and so does a provider type name that Type.GetType
			// cannot load.
			LogonDomainConfigurationElement config = JaltaliaServerConfigurationSection.AllSettings
				.SelectMany(settings => settings.LogonDomains)
				.FirstOrDefault(item => item.Name == domain);

			if (config == null)
				throw new ConfigurationErrorsException(ServerErrors.LogonDomainUnknown.FormatWith(domain));

			ILogonProvider provider = (ILogonProvider)Activator.CreateInstance(Type.GetType(config.ProviderType, throwOnError: true));
			provider.Initialize(config);

			return provider;
		}

		#endregion Methods
	}
}
