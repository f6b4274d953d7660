/*
 * Builds WCF endpoints and bindings from a service repository entry. Each remote address becomes a
 * ServletEndpoint whose id is its position in the list. Each endpoint gets its own binding
 * instance, chosen by the entry's BindingType. Every binding uses streamed transfer, the largest
 * message size and raised reader quotas. Send and receive timeouts come from the entry or from the
 * configured default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	internal partial class WcfServletClientFactory<TServerInterface> : WcfClientFactoryBase<TServerInterface>
		where TServerInterface : class
	{
		protected WcfServletClientFactory(IList<ServletEndpoint> endpoints)
			: base(endpoints)
		{
		}

		public override int MaximumPoolSize => MessagingWcfConfiguration.MaximumPoolSize;

		internal static IList<ServletEndpoint> CreateEndpoints(
				IWebServiceRepositoryEntry entry)
		{
			// Select's index overload numbers the endpoints, so addresses [a, b] yield ids 0 and
			// 1; CreateBinding runs once per address.
			return entry.RemoteAddresses.Select((address, id) => new ServletEndpoint(
					address, CreateBinding(entry), CreateWildcardIdentity(address), id))
					.ToList();
		}

		internal static Binding CreateBinding(IWebServiceRepositoryEntry entry)
		{
			Binding binding = CreateBindingCore(entry);
			TimeSpan timeout;

			// A null entry.Timeout falls back to MessagingWcfConfiguration.RequestTimeout, and
			// both send and receive get the same value.
			binding.SendTimeout = binding.ReceiveTimeout = timeout =
				entry.Timeout ?? MessagingWcfConfiguration.RequestTimeout;

			return binding;
		}

		private static Binding CreateBindingCore(IWebServiceRepositoryEntry entry)
		{
			switch (entry.BindingType)
			{
				case BindingType.BasicHttp:
					return CreateHttpBinding(entry);
				
				case BindingType.NetTcp:
					return CreateNetTcpBinding(entry);
				
				case BindingType.NamedPipe:
					 return CreateNamedPipeBinding(entry);

				default:
					// Any BindingType outside the three handled cases throws.
					throw BasicExceptionBuilder.SwitchClauseDefaultError(
							entry.BindingType);
			}
		}

		private static NetTcpBinding CreateNetTcpBinding(IWebServiceRepositoryEntry entry)
		{
			var binding = new NetTcpBinding(GetSecurityMode<System.ServiceModel.SecurityMode>(entry.SecurityMode))
								{
									TransferMode = TransferMode.Streamed,
									MaxReceivedMessageSize = int.MaxValue,
								};

			// TransportWithMessageCredential requires client certificates at both the message and
			// transport level; every other mode sets both credential types to None.
			if (entry.SecurityMode == SecurityMode.TransportWithMessageCredential)
			{
				binding.Security.Message.ClientCredentialType =
						MessageCredentialType.Certificate;
				binding.Security.Transport.ClientCredentialType =
						TcpClientCredentialType.Certificate;
			}
			else
			{
				binding.Security.Message.ClientCredentialType =
						MessageCredentialType.None;
				binding.Security.Transport.ClientCredentialType =
						TcpClientCredentialType.None;
			}

			IncreaseReaderQuotas(binding.ReaderQuotas);
			return binding;
		}

		private static BasicHttpBinding CreateHttpBinding(IWebServiceRepositoryEntry entry)
		{
			var binding = new BasicHttpBinding(
					GetSecurityMode<BasicHttpSecurityMode>(entry.SecurityMode))
								{
									TransferMode = TransferMode.Streamed,
									MaxReceivedMessageSize = int.MaxValue,
								};

			if (entry.SecurityMode == SecurityMode.TransportWithMessageCredential)
			{
				binding.Security.Message.ClientCredentialType =
						BasicHttpMessageCredentialType.Certificate;
				binding.Security.Transport.ClientCredentialType =
						HttpClientCredentialType.Certificate;
			}
			else
			{
				// Outside TransportWithMessageCredential, the message credential type is UserName
				// and transport authentication is off.
				binding.Security.Message.ClientCredentialType =
						BasicHttpMessageCredentialType.UserName;
				binding.Security.Transport.ClientCredentialType =
						HttpClientCredentialType.None;
			}

			IncreaseReaderQuotas(binding.ReaderQuotas);
			return binding;
		}

		/// <summary>
		/// Lifts the XML reader limits to int.MaxValue, with nesting capped at 255, to match
		/// MaxReceivedMessageSize so that large replies are not rejected while being read.
		/// </summary>
		private static void IncreaseReaderQuotas(XmlDictionaryReaderQuotas quotas)
		{
			quotas.MaxArrayLength = int.MaxValue;
			quotas.MaxBytesPerRead = int.MaxValue;
			quotas.MaxDepth = 255;
			quotas.MaxNameTableCharCount = int.MaxValue;
			quotas.MaxStringContentLength = int.MaxValue;
		}

		/// <summary>
		/// Maps the project's SecurityMode to the WCF enum by member name, so Enum.Parse throws for
		/// any name the target enum lacks; for example, NetNamedPipeSecurityMode defines only None
		/// and Transport.
		/// </summary>
		private static TSecurityMode GetSecurityMode<TSecurityMode>(SecurityMode securityMode)
		{
			return (TSecurityMode)Enum.Parse(
					typeof(TSecurityMode), securityMode.ToString());
		}

		private static Binding CreateNamedPipeBinding(IWebServiceRepositoryEntry entry)
		{
			var binding = new NetNamedPipeBinding(
					GetSecurityMode<NetNamedPipeSecurityMode>(entry.SecurityMode))
								{
									TransferMode = TransferMode.Streamed,
									MaxReceivedMessageSize = int.MaxValue,
								};

			IncreaseReaderQuotas(binding.ReaderQuotas);
			return binding;
		}

		private static readonly object initializeSyncRoot = new object();
	}
}
