/*
 * No-op provider: IsRelevant rejects every request, so ServiceMonitor never builds records, and
 * Persist discards anything handed to it.
 */
using Jaltalia.Messaging.Internal;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Jaltalia.Messaging
{
	internal sealed class IgnoringServiceMonitoringProvider : IServiceMonitoringProvider
	{
		public bool IsRelevant(RequestExecutionInfo requestInfo) => false;

		public void Persist(IEnumerable<MonitoringRecord> records)
		{
		}
	}
}
