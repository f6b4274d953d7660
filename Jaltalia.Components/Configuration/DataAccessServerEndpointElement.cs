/*
 * A configuration element that describes one data access server endpoint by its address and
 * exposes it to WCF callers through an explicit endpoint interface. The binding and remote address
 * are derived on each read. With a null address the binding is null; otherwise every element
 * returns the same static NetTcp binding. The owning collection assigns Id after loading, and
 * IsMatch compares it with a session token so that a session can be tied to one endpoint or to
 * any.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Configuration
{
	public sealed class DataAccessServerEndpointElement : JaltaliaConfigurationElementBase, IWcfEndpoint<Binding, EndpointAddress>
	{
		private const string sAddress = "address";

		public int Id { get; internal set; }

		public DateTime LastUnresponsiveCall { get; set; }

		/// <summary>
		/// This is built once when the type initialises. It is settable, and a replacement affects
		/// every element because the Binding getter reads it each time.
		/// </summary>
		public static Binding DefaultBinding { get; set; } = CreateDefaultBinding();

		Binding IWcfEndpoint<Binding, EndpointAddress>.Binding
		{
			get
			{
				if (Address == null)
				{
					return null;
				}
				return DefaultBinding;
			}
		}

		EndpointAddress IWcfEndpoint<Binding, EndpointAddress>.RemoteAddress
		{
			get
			{
				var address = Address;
				// Unlike the Binding getter, an empty address also yields null here, so an element
				// with "" has a binding but no remote address.
				return address == null || address.IsNullOrEmpty() ? null : new EndpointAddress(address);
			}
		}

		bool IWcfEndpoint.IsLocalhost => false;

		/// <exception cref="ArgumentNullException">When sessionToken is null.</exception>
		public bool IsMatch(WcfSessionToken sessionToken)
		{
			if (sessionToken == null)
			{
				throw new ArgumentNullException(nameof(sessionToken));
			}
			// A token with no endpoint id matches every endpoint. Otherwise the ids must be equal;
			// for example, a token for endpoint 1 matches only the second element of the
			// collection.
			return sessionToken.EndpointId == null || sessionToken.EndpointId == Id;
		}

		[ConfigurationProperty(sAddress, IsRequired = false)]
		public string Address
		{
			get => (string)this[sAddress];
			set => this[sAddress] = value;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage(
			"Microsoft.Reliability",
			"CA2000:DisposeObjectsBeforeLosingScope",
			Justification = "It is an unintended side effect of using an object initialzer.")]
		private static Binding CreateDefaultBinding()
		{
			static void IncreaseReaderQuotas(XmlDictionaryReaderQuotas quotas)
			{
				quotas.MaxArrayLength = int.MaxValue;
				quotas.MaxBytesPerRead = int.MaxValue;
				// Nesting depth is capped at 255, while the other quotas are raised to
				// int.MaxValue.
				quotas.MaxDepth = 255;
				quotas.MaxNameTableCharCount = int.MaxValue;
				quotas.MaxStringContentLength = int.MaxValue;
			}

			// Transport security with no client credential, streamed transfer and messages of up
			// to int.MaxValue bytes.
			var result = new NetTcpBinding(SecurityMode.Transport)
			{
				TransferMode = TransferMode.Streamed,
				MaxReceivedMessageSize = int.MaxValue,
				Security =
				{
					Message =
					{
						ClientCredentialType = MessageCredentialType.None
					},
					Transport =
					{
						ClientCredentialType = TcpClientCredentialType.None
					}
				}
			};
			result.SendTimeout = result.ReceiveTimeout = TimeSpan.FromMinutes(5);
			IncreaseReaderQuotas(result.ReaderQuotas);
			return result;
		}
	}
}
