/*
 * Wraps one WCF client channel for a single endpoint: the constructor creates and opens the
 * channel right away, and the typed proxy is exposed as ServerInterface. After a failed call,
 * HandleException aborts the channel. It rethrows service faults and timeouts as their original
 * exceptions. It records an unavailable or timed-out endpoint on both the session token and the
 * endpoint, and otherwise tells the caller whether another channel might succeed. Dispose closes
 * the channel, or aborts it if it has faulted.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Jaltalia.Diagnostics;


namespace Jaltalia.ServiceModel.Internal
{
	internal sealed class WcfClient<TServerInterface> : IWcfClient<TServerInterface>
		where TServerInterface : class
	{
		internal WcfClient(IWcfEndpoint endpoint, ChannelFactory<TServerInterface> factory)
		{
			LastRemoteAccess = EnvironmentHelper.Now;

			this.endpoint = endpoint;

			// Opening here means a connection failure surfaces from the constructor, and no client
			// object is returned.
			ServerInterface = factory.CreateChannel();
			channel = (IClientChannel)ServerInterface;
			channel.Open();
		}


		public TServerInterface ServerInterface { get; }

		public DateTime LastRemoteAccess { get; set; }

		public bool HandleException(Exception exception, DateTime requestStarted, WcfSessionToken sessionToken)
		{
			if (exception == null)
				throw new ArgumentNullException("exception");

			// The abort comes before classification, so after any handled exception the channel is
			// unusable and the client must be replaced.
			channel.Abort();

			if (exception is FaultException<FaultDetail>)
				throw ExceptionConverter.GetOriginalException(exception);
			else if (IsTimeoutException(exception, requestStarted))
			{
				AvoidEndpoint(sessionToken);

				throw ExceptionConverter.GetOriginalException(exception);
			}
			else if (exception.IsEndpointNotAvailableException())
				AvoidEndpoint(sessionToken);

			return exception.IsOnOtherChannelItCouldWorkException();
		}

		private void AvoidEndpoint(WcfSessionToken sessionToken)

		{
			sessionToken.HandleEndpointNotAvailable();
			endpoint.LastUnresponsiveCall = EnvironmentHelper.Now;
		}

		private static bool IsTimeoutException(Exception exception, DateTime requestStarted)
		{
			// An abort counts as a timeout only after ten seconds: a request started 12 seconds
			// ago qualifies, one started 3 seconds ago does not.
			return exception is TimeoutException || (exception is CommunicationObjectAbortedException && (EnvironmentHelper.Now - requestStarted) >= timeoutThreshold);
		}

		public Int32 EndpointId
		{
			get { return endpoint.Id; }
		}

		public String EndpointIp
		{
			get { return channel.RemoteAddress.Uri.Host; }
		}

		public String EndpointAddress
		{
			get { return channel.RemoteAddress.Uri.ToString(); }
		}

		public void Dispose()
		{
			try
			{
				// Closing a faulted channel throws, so a faulted channel is aborted instead.
				if (channel.State == CommunicationState.Faulted)
					channel.Abort();
				else
					channel.Close();
			}
			catch (FaultException fex)
			{
				logger.Warn("An unknown fault exception was received.", fex);
				channel.Abort();
			}
			catch (CommunicationException cex)
			{
				logger.Warn("Service proxy encountered a communication exception and aborted.", cex);
				channel.Abort();
			}
			catch (TimeoutException tex)
			{
				logger.Warn("Service proxy encountered a timeout exception and aborted.", tex);
				channel.Abort();
			}
			catch (Exception ex)
			{
				// Only this catch rethrows; the three expected exception types are logged and
				// swallowed after aborting.
				logger.Error("Service proxy encountered an unknown exception and aborted", ex);
				channel.Abort();
				throw;
			}
		}


		private readonly IClientChannel channel;
		private readonly IWcfEndpoint endpoint;


#pragma warning disable CA1823
		private static readonly JaltaliaLog logger = new JaltaliaLog(TypeDisplayHelper.GetTypeName(typeof(WcfClient<TServerInterface>), false, true));
		private static readonly TimeSpan timeoutThreshold = TimeSpan.FromSeconds(10);
#pragma warning restore CA1823
	}
}
