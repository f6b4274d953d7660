using System.Collections.Generic;

namespace Jaltalia.Diagnostics.Internal
{
    /// <summary>
    /// Enrich adds data to a single record before records are persisted.
    /// </summary>
    public interface IJaltaliaLogProvider
    {
        void Enrich(LoggingRecord record);

        /// <summary>
        /// May persist a number of records at once.
        /// </summary>
        void Persist(IEnumerable<LoggingRecord> records);
    }
}
