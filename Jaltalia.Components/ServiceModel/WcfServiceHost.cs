/*
 * A ServiceHost for one service type that logs failures under a logger named for that type. Open
 * logs and rethrows. Dispose logs and swallows any Close failure, and Close simply calls Dispose.
 * The internal constructor can add an endpoint for each supplied endpoint. When no contract type
 * is given, it uses the service's first interface marked with ServiceContractAttribute. The public
 * constructor passes no endpoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Jaltalia.Diagnostics;
using Jaltalia.Messaging;
using Jaltalia.Messaging.Internal;
using Jaltalia.ServiceModel.Internal;
using Jaltalia.Threading;


namespace Jaltalia.ServiceModel
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1063:Implement IDisposable Correctly", Justification = "Dispose-Implementierung in ServiceHost ist Buggy - bei Umstellung auf .net core noch mal prüfen")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "KR1012:Classes should be sealed.", Justification = "<Pending>")]
	public class WcfServiceHost : ServiceHost, IDisposable
	{
		public WcfServiceHost(Type serviceType)
			: this(JaltaliaAssert.IsNotNull(serviceType, nameof(serviceType)), null, null)
		{}

		internal WcfServiceHost(Type serviceType, IEnumerable<IWcfEndpoint>? endpoints, Type? contractType)
			: base(serviceType)
		{
			logger = new JaltaliaLog(serviceType);
			Name = logger.Name;

			if (endpoints != null)
			{
				if (contractType == null)
					contractType = serviceType.GetInterfaces().FirstOrDefault(contract => contract.IsDefined(typeof(ServiceContractAttribute), false));

				// Each endpoint is cast to ServletEndpoint, so any other IWcfEndpoint
				// implementation throws InvalidCastException here.
				foreach (ServletEndpoint endpoint in endpoints)
					AddServiceEndpoint(contractType, endpoint.Binding, endpoint.RemoteAddress.Uri);
			}
		}


		/// <summary>
		/// This hides the base Open rather than overriding it, so only calls made through a
		/// WcfServiceHost reference get the logging.
		/// </summary>
		public void Open()
		{
			try
			{
				base.Open();
			}
			catch (Exception exception)
			{
				logger.Error("Open() failed", exception);
				throw;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "TDev: es gibt keinen Finalizer")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "TDev: es gibt keinen Finalizer")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "TDev: Dispose sollte keine Exceptions werfen")]
		public void Dispose()
		{
			try
			{
				base.Close();
			}
			catch (Exception exception)
			{
				logger.Error("Close() failed", exception);
			}
		}

		public void Close()
		{
			Dispose();
		}


		internal String Name { get; }

#pragma warning disable CA2213 // Disposable fields should be disposed
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "KR1017:JaltaliaLog fields should be static and readonly.")]
		private readonly JaltaliaLog logger;
#pragma warning restore CA2213 // Disposable fields should be disposed
	}
}
