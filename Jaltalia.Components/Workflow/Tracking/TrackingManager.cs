/*
 * Queues tracking records for state machine instances in one shared static bulk producer/consumer
 * queue, after the provider has enriched each record. When no queue is set, Track returns without
 * doing anything. Cleanup clears the field before disposing the old queue, so later Track calls
 * find null and return.
 */
using System.Diagnostics.CodeAnalysis;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;
using Jaltalia.Workflow.Persistence;

namespace Jaltalia.Workflow.Tracking
{
    public static partial class TrackingManager
    {
        private static BulkProducerConsumerQueue<TrackingRecord>? trackingRecords;
        private static ITrackingProvider? provider;

        public static void Cleanup()
        {
            // Taking a local copy lets the field be cleared first, so the queue is disposed only
            // after it is no longer visible to Track.
            var queue = trackingRecords;
            trackingRecords = null;
            queue?.Dispose();
        }

        internal static void Track(this IStateMachineInstance stateMachineInstance, string message, KindOfTracking kindOfTracking, TrackingCategory trackingCategory, string? info)
        {
            //In case the Core service is not in use (e.g. Server only scenario) the TrackingManager will not be initialized
            if (trackingRecords == null)
            {
                return;
            }

            TrackingRecord trackingRecord = new TrackingRecord(stateMachineInstance, message, kindOfTracking, trackingCategory, info);
            // Enrichment happens before the record is enqueued, so consumers of the queue only
            // ever see the enriched record.
            Provider.Enrich(stateMachineInstance, trackingRecord);

            trackingRecords.Enqueue(trackingRecord);
        }

        public static void Flush()
        {
            TrackingRecords.Flush();
        }
    }
}
