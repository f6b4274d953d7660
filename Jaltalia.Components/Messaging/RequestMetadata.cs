/*
 * Data-contract metadata carried with a request: caller identity, tracking id, language, tenant,
 * API key, cancellation id and a property bag. Caller identity always comes from the running
 * process at construction. The private constructor sets tracking and language from what it is
 * given: null builds the shared Empty, Empty starts a new tracking id, and any other metadata
 * passes on its tracking id, cancellation id and property bag. The internal parameterless
 * constructor passes the current execution's metadata, so nested requests keep their caller's
 * tracking id.
 */
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using Jaltalia.Security;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;

namespace Jaltalia.Messaging
{
    [DataContract(Namespace = "http://services.example/Messaging")]
    public sealed class RequestMetadata
    {
        /// <summary>
        /// Serialized only once created; reading Properties creates it, so even an unused read
        /// makes it appear in the contract.
        /// </summary>
        [DataMember(Name = "Properties", EmitDefaultValue = false)]
        private PropertyBag properties;

        /// <summary>
        /// Null makes LanguageId follow the current UI culture at read time.
        /// </summary>
        [DataMember(Name = "LanguageId", EmitDefaultValue = false)]
        private int? languageId;

        [DataMember(Name = "CancellationId", EmitDefaultValue = false)]
        private string cancellationId;

        [DataMember(EmitDefaultValue = false)]
        public string UserIdentifier { get; internal set; }

        [DataMember(EmitDefaultValue = false)]
        public string ApplicationName { get; internal set; }

        [DataMember(EmitDefaultValue = false)]
        public string Domain { get; internal set; }

        [DataMember(EmitDefaultValue = false)]
        public Guid TrackingId { get; internal set; }

        [DataMember(EmitDefaultValue = false)]
        public long? TenantId { get; set; }

        [SuppressMessage("Style", "KR1019:Properties of DataContracts should be DataMembers")]
        public string CancellationId
        {
            get => cancellationId;
            internal set
            {
                // Writes to the shared Empty instance are ignored, so it never carries a
                // cancellation id.
                if (this != Empty)
                    cancellationId = value;
            }
        }

        [SuppressMessage("Style", "KR1019:Properties of DataContracts should be DataMembers")]
        public int LanguageId
        {
            get => languageId ?? CultureInfo.CurrentUICulture.LCID;
            set => languageId = value;
        }

        [DataMember(EmitDefaultValue = false)]
        public string ApiKey { get; set; }

        /// <summary>
        /// The bag object is shared by reference with inherited metadata, so entries added through
        /// a child can show up in its parent.
        /// </summary>
        public PropertyBag Properties => LazyInitializer.EnsureInitialized(ref properties);

        /// <summary>
        /// Built from null, so it has Guid.Empty tracking and the invariant culture's LCID, 127.
        /// </summary>
        internal static RequestMetadata Empty { get; } = new RequestMetadata(null);

        private RequestMetadata(RequestMetadata current)
        {
            // Never copied from the parent metadata; always taken from the running process.
            UserIdentifier = PermissionContext.UserPrincipalNameWithHost;
            ApplicationName = EnvironmentHelper.ApplicationName;
            Domain = EnvironmentHelper.RootNamespace;

            if (current == null)
            {
                TrackingId = Guid.Empty;
                languageId = CultureInfo.InvariantCulture.LCID;
            }
            else if (current == Empty)
            {
                TrackingId = EnvironmentHelper.NewGuid(true);
                languageId = CultureInfo.CurrentUICulture.LCID;
            }
            else
            {
                TrackingId = current.TrackingId;
                languageId = CultureInfo.CurrentUICulture.LCID;
                CancellationId = current.CancellationId;
                properties = current.properties;
            }
        }

        /// <summary>
        /// With no current execution this passes null, giving the same tracking and language
        /// defaults as Empty.
        /// </summary>
        internal RequestMetadata() : this(ServiceMonitor.CurrentExecutionInfo?.Metadata)
        {
        }
    }
}
