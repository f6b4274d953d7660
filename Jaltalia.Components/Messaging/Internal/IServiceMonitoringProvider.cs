/*
 * Decides whether an execution is relevant for monitoring and persists batches of monitoring
 * records.
 */
using System.Collections.Generic;

namespace Jaltalia.Messaging.Internal;

public interface IServiceMonitoringProvider
{
	bool IsRelevant( RequestExecutionInfo executionInfo );
	void Persist( IEnumerable<MonitoringRecord> records );
}
