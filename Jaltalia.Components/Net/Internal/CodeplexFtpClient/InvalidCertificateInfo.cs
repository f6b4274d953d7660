using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Jaltalia.Net.Internal.CodeplexFtpClient;

/// <summary>
/// The server certificate that failed validation; a handler sets <see cref="Ignore"/> to accept it anyway.
/// </summary>
internal sealed class InvalidCertificateInfo
{
    internal InvalidCertificateInfo(X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
    {
        Certificate = certificate;
        Chain = chain;
        PolicyErrors = policyErrors;
    }

    public X509Certificate Certificate { get; }

    public X509Chain Chain { get; }

    public SslPolicyErrors PolicyErrors { get; }

    public bool Ignore { get; set; }
}
