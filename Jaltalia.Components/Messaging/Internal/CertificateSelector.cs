/*
 * Finds X.509 certificates in the Windows certificate stores for client and server authentication.
 * Client selection first tries the current user's store with the user principal name, then the
 * local machine store with the full machine name, and throws SecurityException when neither yields
 * a certificate. Server lookup searches the local machine store and returns every certificate that
 * passes the filter in GetCertificates. That filter requires the certificate to be inside its
 * validity window, not named as its own issuer, carrying the required enhanced key usage, with a
 * chain that builds and, by default, passing IsIssuedByJaltalia. Each check logs its outcome
 * through the shared logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using Jaltalia.Collections;
using Jaltalia.Diagnostics;
using Jaltalia.Extensions;

namespace Jaltalia.Messaging.Internal
{
    public static partial class CertificateSelector
    {
        /// <summary>
        /// Enhanced key usage OIDs, compared as exact strings in IsValidForUsage; the client one is
        /// used by SelectClientCertificate and the server one by GetServerCertificates.
        /// </summary>
        const string clientAuthentication = "1.3.6.1.5.5.7.3.2";
        const string serverAuthentication = "1.3.6.1.5.5.7.3.1";
        static readonly JaltaliaLog logger = new JaltaliaLog(typeof(CertificateSelector));
        /// <summary>
        /// Store names opened under the chosen StoreLocation; servers search both listed stores
        /// unless the caller passes its own names.
        /// </summary>
        static readonly string[] clientStoreNames = { "My" };
        static readonly string[] serverStoreNames = { "My", "WebHosting" };

        public static X509Certificate2 SelectClientCertificate(bool mustBeIssuedByJaltalia = true)
        {
            logger.InfoFormat("SelectClientCertificate({0})", mustBeIssuedByJaltalia);
            // The ?? chain stops at the first non-null result, so a user-store certificate wins
            // over a machine-store one and the machine-store lookup is skipped.
            return SelectCertificate(StoreLocation.CurrentUser, clientStoreNames, clientAuthentication, EnvironmentHelper.UserPrincipalName, mustBeIssuedByJaltalia) ??
                SelectCertificate(StoreLocation.LocalMachine, clientStoreNames, clientAuthentication, EnvironmentHelper.FullMachineName, mustBeIssuedByJaltalia) ??
                throw new SecurityException(ComponentErrors.NoValidClientCertificateFound);
        }

        public static IEnumerable<X509Certificate2> GetServerCertificates(string[] storeNames = null, bool mustBeIssuedByJaltalia = true)
        {
            // A null storeNames falls back to serverStoreNames; an empty array opens no store and
            // yields an empty result.
            return GetCertificates(StoreLocation.LocalMachine, storeNames ?? serverStoreNames, serverAuthentication, mustBeIssuedByJaltalia);
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so the caller must throw it.
        /// </summary>
        public static Exception NoValidServerCertificateFound()
        {
            return new SecurityException(ComponentErrors.NoValidServerCertificateFound);
        }

        static bool IsSubjectMentioned(X509Certificate2 certificate, string subject, bool useWildcard)
        {
            // Candidate names are every subject alternative name value plus the subject's CN
            // values, with nulls dropped.
            IList<string> subjects = certificate.GetSubjectAlternativeNames()
                .Select(altName => altName.Value)
                .Concat(certificate.GetSubject().FindValue("CN"))
                .WhereNotNull()
                .ToList();

            // Wildcard example: "*.example.com" becomes ".example.com" after Substring(1), so
            // "host.example.com" and "a.b.example.com" match, but "example.com" does not. Without
            // wildcards, a name must equal subject exactly, ignoring case.
            bool result = useWildcard ?
                subjects.Any(certificateSubject => certificateSubject.StartsWith("*.", StringComparison.Ordinal) && subject.EndsWith(certificateSubject.Substring(1), StringComparison.OrdinalIgnoreCase)) :
                subjects.Any(certificateSubject => certificateSubject.Equals(subject, StringComparison.OrdinalIgnoreCase));

            logger.InfoFormat("IsSubjectMentioned({0}, {1}, {2}) = {3}", certificate.Thumbprint, subject, useWildcard, result);
            return result;
        }

        static IEnumerable<X509Certificate2> GetCertificates(StoreLocation storeLocation, string[] storeNames, string usage, bool mustBeIssuedByJaltalia)
        {
            // now is read once, so every certificate in every store is checked against the same
            // instant; both bounds are strict, so a certificate is excluded at exactly its
            // NotBefore or NotAfter.
            DateTime now = EnvironmentHelper.Now;
            var result = new List<X509Certificate2>();

            foreach (string storeName in storeNames)
            {
                // Each store is opened read-only and disposed before the next one; all results
                // share one list, so a certificate present in two stores can appear twice.
                using (var store = new X509Store(storeName, storeLocation))
                {
                    store.Open(OpenFlags.ReadOnly);
                    result.Add(
                        from certificate in store.Certificates.OfType<X509Certificate2>()
                        where certificate.NotBefore < now && certificate.NotAfter > now
                            && certificate.SubjectName.Name != certificate.IssuerName.Name
                            && IsValidForUsage(certificate, usage)
                            && IsChainValid(certificate, mustBeIssuedByJaltalia)
                            && (!mustBeIssuedByJaltalia || IsIssuedByJaltalia(certificate))
                        select certificate);
                }
            }

            // The guard avoids building the thumbprint string when info logging is off.
            if (logger.IsInfoEnabled)
                logger.InfoFormat("GetCertificates({0}, {1}, {2}, {3}) returns {4} items: {5}", storeLocation, String.Join(", ", storeNames), usage, mustBeIssuedByJaltalia, result.Count, String.Join(", ", result.Select(item => item.Thumbprint)));

            return result;
        }

        [SuppressMessage("Style", "IDE0056:Use index operator")]
        static bool IsChainValid(X509Certificate2 certificate, bool mustBeIssuedByJaltalia)
        {
            using (var chain = new X509Chain())
            {
                // Revocation is not checked, so a revoked certificate can still make Build return
                // true.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                bool result = chain.Build(certificate);

                if (mustBeIssuedByJaltalia)
                    result = result && IsIssuedByJaltalia(chain.ChainElements[chain.ChainElements.Count - 1].Certificate);

                logger.InfoFormat("IsChainValid({0}, {1}) = {2}", certificate.Thumbprint, mustBeIssuedByJaltalia, result);
                return result;
            }
        }

        static bool IsValidForUsage(X509Certificate2 certificate, string usage)
        {
            // A certificate without an enhanced key usage extension yields false; otherwise any
            // listed OID equal to usage is enough.
            bool result = certificate.Extensions.OfType<X509EnhancedKeyUsageExtension>()
                .Select(extension => extension.EnhancedKeyUsages)
                .SelectMany(collection => collection.OfType<System.Security.Cryptography.Oid>())
                .Any(oid => oid.Value == usage);

            logger.InfoFormat("IsValidForUsage({0}, {1}) = {2}", certificate.Thumbprint, usage, result);
            return result;
        }
    }
}
