/*
 * Serializable web-service repository entry adding binding, security mode, an optional timeout and
 * remote addresses to the base entry; RemoteAddresses starts as an empty array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
    [Serializable]
    [SuppressMessage("Style", "KR1012:Classes should be sealed.")]
    public class WebServiceRepositoryEntryDto : ServiceRepositoryEntryDto, IWebServiceRepositoryEntry
    {
        public BindingType BindingType { get; set; }

        public SecurityMode SecurityMode { get; set; }

        public TimeSpan? Timeout { get; set; }

        public IEnumerable<string> RemoteAddresses { get; set; } = Array.Empty<string>();
    }
}
