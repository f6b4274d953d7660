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
			// Each call adds every record of the batch, so Records counts single records, not
			// batches.
			Records.Add(records);
		}

		public IList<MonitoringRecord> Records { get; } = new List<MonitoringRecord>();
	}
}
