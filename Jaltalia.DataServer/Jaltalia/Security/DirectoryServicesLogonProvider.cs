/*
 * Checks a user name and password by binding to the directory servers of a logon domain's
 * configuration. Servers are tried in their sorted order. The first server that answers decides
 * the result and becomes the preferred server.
 */
using Jaltalia.Configuration.DataAccessServer;
using System.DirectoryServices;
using System.Runtime.InteropServices;

namespace Jaltalia.Security
{
	/// <summary>
	/// Provides direct logon via System.DirectoryServices.
	/// </summary>
	internal sealed class DirectoryServicesLogonProvider : ILogonProvider
	{
		#region Fields

		private const int ServerIsNotOperational = unchecked((int)0x8007203A);
		private const int BadCredentials = unchecked((int)0x8007052E);

		private LogonDomainConfigurationElement configuration;

		#endregion Fields

		#region Methods

		#region Implementation of ILogonProvider

		public void Initialize(LogonDomainConfigurationElement config)
		{
			configuration = config;
		}

		public bool IsLogonValid(string userName, string password)
		{
			// missing credentials would bind with the service's own identity
			if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
				return false;

			LogonServerConfigurationElementCollection logonServers = configuration.LogonServers;
			int count = logonServers.Count;

			int serverCount = 0;
			// A server that is not operational is skipped for the next one; any other COM error,
			// or a failure on the last server, propagates. For example, with three servers where
			// the first two are not operational, the third server's answer is returned.
			foreach (LogonServerConfigurationElement server in logonServers.Sorted)
			{
				try
				{
					bool isValid = IsLogonValidCore(server.Name, userName, password);

					// set to preferred server
					logonServers.Preferred = server;
					return isValid;
				}
				catch (COMException exception)
				{
					// if max server count reached, throw exception
					if (++serverCount == count)
						throw;

					if (exception.ErrorCode != ServerIsNotOperational)
						throw;
				}
			}

			// Reached, for example, when the server list is empty.
			return false;
		}

		#endregion Implementation of ILogonProvider

		private static bool IsLogonValidCore(string path, string userName, string password)
		{
			using (DirectoryEntry entry = new DirectoryEntry(path, userName, password,
				AuthenticationTypes.Secure | AuthenticationTypes.Encryption))
			{
				try
				{
					// if native object cannot be fetched, the logon is invalid
					return entry.NativeObject != null;
				}
				catch (COMException exception)
				{
					// Rejected credentials give false. Other COM errors go to IsLogonValid, which
					// decides whether to try the next server.
					if (exception.ErrorCode != BadCredentials)
						throw;

					return false;
				}
			}
		}

		#endregion Methods
	}
}
