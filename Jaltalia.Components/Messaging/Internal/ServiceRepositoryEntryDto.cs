/*
 * Serializable base data for a service repository entry: entry type, request name, subdomain and
 * active flag. Its string fields start empty, not null.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
    [Serializable]
    [DebuggerDisplay("{RequestName}")]
    [SuppressMessage("Style", "KR1012:Classes should be sealed.")]
    public class ServiceRepositoryEntryDto : IServiceRepositoryEntry
    {
        public ServiceRepositoryEntryType EntryType { get; set; }

        public string RequestName { get; set; } = string.Empty;

        public string SubdomainName { get; set; } = string.Empty;

        public bool IsActive { get; set; }
    }
}
