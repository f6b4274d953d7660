using System.Security.Cryptography.X509Certificates;
using Jaltalia.Extensions;
using Jaltalia.Messaging.Internal;

namespace Jaltalia.Security;

public sealed partial class ClientIdentity
{
    /// <summary>
    /// The identity of the caller of the running service request, from its client certificate; a
    /// call without certificate gets the empty, invalid identity.
    /// </summary>
    public static ClientIdentity Current
        => GetCurrentClientCertificate() is { } certificate
            ? cache.GetValue(certificate.Thumbprint, _ => new ClientIdentity(certificate))
            : nullIdentity;

    /// <summary>
    /// A name with '@' is a user principal name and valid when the user is known, with the groups
    /// read by ReadGroups; any other name is a host name.
    /// </summary>
    private ClientIdentity(string identity)
    {
        Name = identity ?? string.Empty;
        IsHostName = Name.Length > 0 && Name.IndexOf('@') < 0;
        authorizations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (Name.Length > 0 && !IsHostName && userLogins.TryGetValue(Name, out var login))
        {
            UserPrincipalName = Name;
            if (authorizationsForUsers.TryGetValue(login, out var groups))
                authorizations = groups;
        }

        IsValid = IsHostName || UserPrincipalName != null;
    }

    /// <summary>
    /// The user principal name of a user certificate, else the DNS name of a host certificate, else
    /// the subject's common name.
    /// </summary>
    private static string GetIdentity(X509Certificate2 certificate)
    {
        var alternativeNames = certificate.GetSubjectAlternativeNames().ToList();
        return alternativeNames.FindValue("Principal Name")
            ?? alternativeNames.FindValue("DNS Name")
            ?? certificate.GetSubject().FindValue("CN")
            ?? string.Empty;
    }

    private static bool IsCertificateIssuedByJaltalia(X509Certificate2 certificate) => CertificateSelector.IsIssuedByJaltalia(certificate);
}
