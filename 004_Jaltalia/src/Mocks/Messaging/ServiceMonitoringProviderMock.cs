using System.Collections.Generic;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Mocks.Messaging
{
	public sealed class ServiceMonitoringProviderMock : IServiceMonitoringProvider
	{
		public bool IsRelevant(RequestExecutionInfo executionInfo)
		{
			return true;
		}

		public void Persist(IEnumerable<MonitoringRecord> records)
		{
			// Each call adds the whole batch as one entry, so Records counts batches, not single
			// records.
			Records.Add(records);
		}

		public IList<MonitoringRecord> Records { get; } = new List<MonitoringRecord>();
	}
}
