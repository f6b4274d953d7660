/*
 * Defines a disposable record of one API request, with its payloads, timing, caller details and
 * tracking id, and a provider that takes batches of such records.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.Workflow.Monitoring
{
    public interface ICamundaApiRequestMonitorEntry : IDisposable
    {
        bool WasSuccessful { get; }
        /// <summary>
        /// Exception is the only member with a setter, so a failure can be attached after the entry
        /// exists.
        /// </summary>
        Exception Exception { get; set; }
        string ClassName { get; }
        string MethodName { get; }
        string RequestPayload { get; }
        string ResultPayload { get; }
        DateTime StartTime { get; }
        DateTime? EndTime { get; }
        string RequestingUserIdentifier { get; }
        string RequestingApplicationName { get; }
        string RequestingDomain { get; }
        Guid TrackingId { get; }
        string ExecutingMachineName { get; }
    }

    public interface ICamundaApiRequestMonitorProvider
    {
        void MonitorEntries(IEnumerable<ICamundaApiRequestMonitorEntry> entries);
    }
}
