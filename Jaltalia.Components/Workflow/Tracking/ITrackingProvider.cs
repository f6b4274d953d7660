using System.Collections.Generic;
using Jaltalia.Workflow.Persistence;

namespace Jaltalia.Workflow.Tracking;

/// <summary>
/// Provides a persistence mechanism for persisting tracking records.
/// </summary>
public interface ITrackingProvider
{
    /// <summary>
    /// Persists the collection of tracking records.
    /// </summary>
    /// <param name="trackingRecords">The tracking records.</param>
    void Persist(IEnumerable<TrackingRecord> trackingRecords);

    /// <summary>
    /// Enriches a tracking record with additional information about a workflow.
    /// </summary>
    /// <param name="stateMachineInstance">The workflow instance of the tracking record.</param>
    /// <param name="trackingRecord">The tracking record to be enriched.</param>
    void Enrich(IStateMachineInstance stateMachineInstance, TrackingRecord trackingRecord);
}
