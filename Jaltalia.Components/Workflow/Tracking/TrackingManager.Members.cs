/*
 * Sets up tracking with a provider and a bulk queue that hands collected records to the provider's
 * Persist. Both accessors throw InvalidOperationException until Initialize has run.
 */
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Workflow.Tracking;

public static partial class TrackingManager
{
    /// <summary>
    /// Starts tracking: records are enriched by the provider and persisted in bulks.
    /// </summary>
    public static void Initialize(ITrackingProvider trackingProvider)
    {
        // Cleanup runs before the argument is checked, so it still runs when a null provider then
        // makes the call throw.
        Cleanup();
        provider = trackingProvider ?? throw new ArgumentNullException(nameof(trackingProvider));
        trackingRecords = new BulkProducerConsumerQueue<TrackingRecord>(trackingProvider.Persist, TimeSpan.FromSeconds(1));
    }

    private static ITrackingProvider Provider
        => provider ?? throw new InvalidOperationException(string.Format(WorkflowErrors.StateMachineNotInitialized, nameof(TrackingManager)));

    private static BulkProducerConsumerQueue<TrackingRecord> TrackingRecords
        => trackingRecords ?? throw new InvalidOperationException(string.Format(WorkflowErrors.StateMachineNotInitialized, nameof(TrackingManager)));
}
