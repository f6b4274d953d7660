using System.Security.Cryptography.X509Certificates;
using Jaltalia.Diagnostics;
using Jaltalia.Extensions;

namespace Jaltalia.Messaging.Internal;

public static partial class CertificateSelector
{
    /// <summary>
    /// The organisation that issues the certificates of the framework.
    /// </summary>
    private const string issuerOrganization = "Jaltalia";

    /// <summary>
    /// The server certificate for this machine from the local machine stores; in unit test runs any issuer is accepted.
    /// </summary>
    public static X509Certificate2 SelectServerCertificate(bool isUnitTestRunning = false)
    {
        logger.InfoFormat("SelectServerCertificate({0})", isUnitTestRunning);
        var certificates = GetServerCertificates(mustBeIssuedByJaltalia: !isUnitTestRunning).ToList();
        return certificates.FirstOrDefault(certificate => IsSubjectMentioned(certificate, EnvironmentHelper.FullMachineName, false))
            ?? certificates.FirstOrDefault(certificate => IsSubjectMentioned(certificate, EnvironmentHelper.FullMachineName, true))
            ?? throw NoValidServerCertificateFound();
    }

    /// <summary>
    /// The first certificate from the stores that names the subject, exactly or by wildcard; null when none does.
    /// </summary>
    private static X509Certificate2? SelectCertificate(StoreLocation storeLocation, string[] storeNames, string usage, string subject, bool mustBeIssuedByJaltalia)
    {
        var certificates = GetCertificates(storeLocation, storeNames, usage, mustBeIssuedByJaltalia);
        return certificates.FirstOrDefault(certificate => IsSubjectMentioned(certificate, subject, false))
            ?? certificates.FirstOrDefault(certificate => IsSubjectMentioned(certificate, subject, true));
    }

    /// <summary>
    /// True when the organisation (O) of the issuer is the framework's own.
    /// </summary>
    internal static bool IsIssuedByJaltalia(X509Certificate2 certificate)
    {
        var organization = new X500DistinguishedName(certificate.IssuerName.RawData).Name?
            .Split(',').Select(part => part.Trim())
            .FirstOrDefault(part => part.StartsWith("O=", StringComparison.OrdinalIgnoreCase))?.Substring(2);
        return string.Equals(organization, issuerOrganization, StringComparison.OrdinalIgnoreCase);
    }
}
