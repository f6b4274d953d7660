/*
 * Represents a caller's identity, built either from a string or from an X.509 client certificate,
 * together with whether it is valid and which authorization groups it belongs to. All instances
 * share static tables loaded from the database through AuthorizationHelper: the domain list loads
 * lazily, and user logins load when the type is first initialized. They also share a per-user
 * group map that ReadGroups fills and a cache keyed by string. HasAnyAuthorization checks
 * requested groups against the instance's own authorization set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Claims;
using System.ServiceModel;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Messaging;
using Jaltalia.Security.Internal;

namespace Jaltalia.Security;

public sealed partial class ClientIdentity
{
    private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(ClientIdentity));

    /// <summary>
    /// The domain query runs only when Value is first read, and ReadGroups forces that read.
    /// </summary>
    private static readonly Lazy<IDictionary<string, string>> domains = new Lazy<IDictionary<string, string>>(AuthorizationHelper.GetDomains);
    private static readonly ClientIdentity nullIdentity = new ClientIdentity(string.Empty);
    private static readonly IDictionary<string, string> userLogins = AuthorizationHelper.GetUserLogins();
    /// <summary>
    /// Keys are user logins compared case-insensitively. ReadGroups replaces the set of each user
    /// it returns again and keeps entries for users it does not return.
    /// </summary>
    private static readonly IDictionary<string, ISet<string>> authorizationsForUsers = new Dictionary<string, ISet<string>>(StringComparer.OrdinalIgnoreCase);
    private static readonly ICacheDictionary<string, ClientIdentity> cache = new CacheDictionary<string, ClientIdentity>();

    private readonly ISet<string> authorizations;

    internal X509Certificate2? Certificate { get; }
    public bool IsHostName { get; }
    public string Name { get; }
    public string? UserPrincipalName { get; private set; }
    public bool IsValid { get; }

    /// <summary>
    /// Group names are de-duplicated case-insensitively before querying, so "Admins" and "admins"
    /// cost one lookup.
    /// </summary>
    public static void ReadGroups(IEnumerable<string> authorizedGroups)
    {
        // Retrieve domain list
        _ = domains.Value;

        // ReSharper disable once HeapView.BoxingAllocation
        foreach (var item in AuthorizationHelper.GetAuthorizationsForUsers(authorizedGroups.Distinct(StringComparer.OrdinalIgnoreCase)))
        {
            authorizationsForUsers[item.Key] = item.Value;
        }
    }

    /// <summary>
    /// IsValid ends up as the AND of the result for the certificate's identity and the chain check,
    /// so a good chain never turns an invalid identity valid.
    /// </summary>
    private ClientIdentity(X509Certificate2 certificate)
        // ReSharper disable once ConvertToPrimaryConstructor
        : this(GetIdentity(certificate))
    {
        Certificate = certificate;
        IsValid &= IsCertificateValid(certificate);
    }

    public ClientIdentity(string identity, bool isValid)
        // ReSharper disable once ConvertToPrimaryConstructor
        : this(identity)
    {
        IsValid &= isValid;
    }

    [SuppressMessage("Style", "IDE0022:Use expression body for methods")]
    private static X509Certificate2? GetCurrentClientCertificate()
    {
        // Each missing link in operation context, security context and authorization context
        // yields null; otherwise the certificate comes from the first X.509 claim set, or null if
        // there is none.
        var context = ServiceMonitor.LastExecutionInfo.OperationContext;
        if (context is null)
        {
            return null;
        }

        var securityContext = context.ServiceSecurityContext;
        if (securityContext is null)
        {
            return null;
        }

        var authenticationContext = securityContext.AuthorizationContext;
        if (authenticationContext is null)
        {
            return null;
        }

        return authenticationContext.ClaimSets
            .OfType<X509CertificateClaimSet>()
            .FirstOrDefault()?.X509Certificate;
    }

    [SuppressMessage("Style", "IDE0056:Use index operator")]
    private static bool IsCertificateValid(X509Certificate2 certificate)
    {
        using var chain = new X509Chain();
        // Revocation is not checked, so only chain building and the root issuer decide validity.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        if (!chain.Build(certificate))
        {
            logger.Warn(ComponentErrors.InvalidCertificateChain);
            return false;
        }

        // The last chain element is the root, and only its issuer is tested; a rejected root logs
        // a warning.
        var rootCertificate = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
        var isJaltaliaCertificate = IsCertificateIssuedByJaltalia(rootCertificate);
        if (!isJaltaliaCertificate)
        {
            logger.Warn(ComponentErrors.InvalidCertificateIssuer);
        }

        return isJaltaliaCertificate;
    }

    public bool HasAnyAuthorization(IEnumerable<string> authorizedGroups)
    {
        // Returns true when at least one requested group is in this identity's set, and false for
        // an empty request.
        return authorizations.Overlaps(authorizedGroups);
    }
}
