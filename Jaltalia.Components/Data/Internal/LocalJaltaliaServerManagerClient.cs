/*
 * Wraps an in-process IJaltaliaServerManager as an IWcfClient, so code that expects a pooled WCF
 * client can call the server manager directly. Endpoint values are fixed, LastRemoteAccess returns
 * the current time and ignores writes, and Dispose does nothing, so there is no connection state
 * to manage.
 */
using System;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using Jaltalia.Data.Interfaces;
using System.ServiceModel;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Internal
{
	internal sealed class LocalJaltaliaServerManagerClient : IWcfClient<IJaltaliaServerManager>
	{
		internal LocalJaltaliaServerManagerClient ( IJaltaliaServerManager serverManager )
		{
			ServerInterface = serverManager;
		}

		public IJaltaliaServerManager ServerInterface
		{
			get; private set;
		}

		/// <summary>
		/// Only a FaultException&lt;FaultDetail&gt; is rethrown, after ExceptionConverter turns it
		/// into the exception it carries; for any other exception the method returns false.
		/// </summary>
		public bool HandleException(Exception exception, DateTime requestStarted, WcfSessionToken sessionToken )
		{
			if ( ShouldImmediatelyThrow ( exception ) )
			{
				throw ExceptionConverter.GetOriginalException ( exception );
			}
			return false;
		}

		private static bool ShouldImmediatelyThrow(Exception exception)
		{
			return exception is FaultException<FaultDetail>;
		}


		/// <summary>
		///     Returns the endpoint id.
		/// </summary>
		public int EndpointId
		{
			get { return 0; }
		}

		/// <summary>
		///     Returns the endpoint IP.
		/// </summary>
		public string EndpointIp
		{
			get { return "127.0.0.1"; }
		}

		/// <summary>
		///     Returns the endpoint address.
		/// </summary>
		public string EndpointAddress
		{
			get { return "(local)"; }
		}

		/// <summary>
		///     The last time the client was used.
		/// </summary>
		public DateTime LastRemoteAccess
		{
			get { return EnvironmentHelper.Now; }

			set
			{
			}
		}

		public void Dispose()
		{
		}
	}
}
