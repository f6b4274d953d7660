/*
 * Record of one request execution for monitoring. Request identity and caller data are read
 * through from the RequestExecutionInfo on each access. Timing starts when the record is created,
 * and Finish stops it and stores end time, reply and exception.
 */
using Jaltalia.Diagnostics;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Jaltalia.Messaging.Internal
{
    public sealed class MonitoringRecord
    {
        private readonly RequestExecutionInfo executionInfo;
        /// <summary>
        /// Starts at construction, so Duration counts from record creation and keeps growing until
        /// Finish stops it.
        /// </summary>
        private readonly Stopwatch duration = Stopwatch.StartNew();

        public IRequestBase Request => executionInfo.Request;

        public string Name => executionInfo.Name;

        public ServiceRepositoryEntryType ExecutionType => executionInfo.ExecutionType;

        public object Reply { get; private set; }

        public Exception Exception { get; private set; }

        public DateTime Start { get; } = EnvironmentHelper.Now;

        public DateTime End { get; private set; }

        public TimeSpan Duration => duration.Elapsed;

        /// <summary>
        /// These read the execution's metadata each time instead of copying it into the record.
        /// </summary>
        public string RequestingUserIdentifier => executionInfo.Metadata.UserIdentifier;

        public string RequestingApplicationName => executionInfo.Metadata.ApplicationName;

        public string RequestingDomain => executionInfo.Metadata.Domain;

        public Guid TrackingId => executionInfo.Metadata.TrackingId;

        [SuppressMessage("Microsoft.Performance", "CA1822:Mark members as static")]
        public string ExecutingMachineName => EnvironmentHelper.FullMachineName;

        [SuppressMessage("Microsoft.Performance", "CA1822:Mark members as static")]
        public string ExecutingDomain => EnvironmentHelper.RootNamespace;

        internal MonitoringRecord(RequestExecutionInfo executionInfo) => this.executionInfo = executionInfo;

        /// <summary>
        /// Until this runs, End, Reply and Exception keep their default values.
        /// </summary>
        internal void Finish(object reply, Exception exception)
        {
            duration.Stop();

            End = EnvironmentHelper.Now;
            Reply = reply;
            Exception = exception;
        }
    }
}
