/*
 * Service host for TService that opens itself in the constructor, so creating it starts the
 * service. During unit tests without a configured service certificate, it first selects a test
 * server certificate.
 */
using JetBrains.Annotations;
using Jaltalia.Diagnostics;
using Jaltalia.Messaging.Internal;
using System.ServiceModel.Description;

namespace Jaltalia.ServiceModel.Internal;

[UsedImplicitly]
internal sealed class WcfServiceHost<TService> : WcfServiceHost where TService : class, new()
{
    internal WcfServiceHost([InstantHandle]IEnumerable<IWcfEndpoint>? endpoints = null, Type? contractType = null)
        : base(typeof(TService), endpoints, contractType)
    {
        if (EnvironmentHelper.IsUnitTestRunning && Credentials.ServiceCertificate.Certificate is null)
        {
            Credentials.ServiceCertificate.Certificate = CertificateSelector.SelectServerCertificate(isUnitTestRunning: true);
        }

        Open();
    }
}
