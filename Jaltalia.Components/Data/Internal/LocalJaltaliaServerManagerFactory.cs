using System;
using Jaltalia.Configuration;
using Jaltalia.Data.Interfaces;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Data.Internal
{
	/// <summary>
	/// Represents a factory that creates local <see cref="IJaltaliaServerManager"/> clients.
	/// </summary>
	public sealed class LocalJaltaliaServerManagerFactory : IWcfClientFactory<IJaltaliaServerManager>
	{
		/// <summary>
		/// Every client created by this factory shares this single server manager instance.
		/// </summary>
		private readonly IJaltaliaServerManager serverManager;
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LocalJaltaliaServerManagerFactory"/> class.
		/// </summary>
		private LocalJaltaliaServerManagerFactory(IJaltaliaServerManager serverManager)
		{
			// The factory can only be built through Initialize, and a null manager is rejected
			// here.
			this.serverManager = serverManager ?? throw new ArgumentNullException(nameof(serverManager));
		}

		#endregion

		/// <summary>
		/// Initializes the factory with the specified server manager.
		/// </summary>
		/// <param name="serverManager">The server manager.</param>
		public static void Initialize(IJaltaliaServerManager serverManager)
		{
			// After this call, every client created for IJaltaliaServerManager is local, replacing
			// any remote factory registered earlier.
			WcfManager<IJaltaliaServerManager>.DefaultInstance.Initialize(new LocalJaltaliaServerManagerFactory(serverManager));
		}

		#region IJaltaliaServerManagerFactory Members

		/// <summary>
		/// Creates an implementation of an <see cref="IWcfClient{TServerManager}"/> object.
		/// </summary>
		/// <param name="sessionToken">An object that identifies the proposed client's session.</param>
		/// <returns>The created client object.</returns>
		IWcfClient<IJaltaliaServerManager> IWcfClientFactory<IJaltaliaServerManager>.CreateClient(WcfSessionToken sessionToken)
		{
			// The session token is ignored and a new wrapper is returned on every call.
			return new LocalJaltaliaServerManagerClient(serverManager);
		}

		/// <summary>
		/// The number of remote endpoints that are known for client creation purposes.
		/// </summary>
		/// <remarks>This is used by the calling application as guidance.  Actual limits to the
		/// nunmber of clients created will be determined by <see cref="MaximumPoolSize"/>.
		/// </remarks>
		public int EndpointCount
		{
			// There is one logical endpoint, the local manager.
			get { return 1; }
		}

		/// <summary>
		/// The maximum number of clients that the <see cref="IWcfClientFactory{TServerManager}"/> will pool.
		/// </summary>
		public int MaximumPoolSize
		{
			get
			{
				// There is no pooling limit, because local clients hold no connection.
				return int.MaxValue;
			}
		}

		#endregion
	}
}
