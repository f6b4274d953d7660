/*
 * Read-only value naming a request, its bindings and service path; nothing here assigns them, so a
 * plain new instance holds three nulls.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
    [SuppressMessage("Performance", "CA1815:Override equals and operator equals on value types")]
    public readonly struct RequestHostingInfo
    {
        public string RequestName { get; }

        public IEnumerable<RequestBindingInfo> Bindings { get; }

        public string ServicePath { get; }
    }
}
