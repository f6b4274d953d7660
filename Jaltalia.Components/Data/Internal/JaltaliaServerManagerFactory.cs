using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Jaltalia.Configuration;
using Jaltalia.Data.Interfaces;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Data.Internal
{
	/// <summary>
	/// Creates remote WCF clients for the given endpoints; the pool size comes from client
	/// configuration.
	/// </summary>
	internal sealed class JaltaliaServerManagerFactory : WcfClientFactoryBase<IJaltaliaServerManager>
	{
		/// <summary>
		///     Constructor.
		/// </summary>
		private JaltaliaServerManagerFactory(IEnumerable<IWcfEndpoint<Binding, EndpointAddress>> endpoints)
			:base(endpoints)
		{
		}

		internal static void Initialize(IEnumerable<IWcfEndpoint<Binding, EndpointAddress>> endpoints)
		{
			// Registers the factory as the default for IJaltaliaServerManager, replacing whichever
			// factory the manager held before.
			WcfManager<IJaltaliaServerManager>.DefaultInstance.Initialize(new JaltaliaServerManagerFactory(endpoints));
		}

		/// <summary>
		///     The maximum size of the connection pool.
		/// </summary>
		public override int MaximumPoolSize
		{
			// This is read from configuration on every access, not cached.
			get { return JaltaliaClientConfigurationSection.Settings.MaximumConnectionPoolSize; }
		}
	}
}
