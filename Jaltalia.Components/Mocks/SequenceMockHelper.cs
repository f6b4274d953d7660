using System.Collections.Concurrent;
using Jaltalia.Mocks.Internal;

namespace Jaltalia.Mocks
{
    /// <summary>
    /// Hands out mock sequence values, one counter per database, schema and sequence name (ignoring
    /// case); every counter starts at <see cref="StartValue"/>.
    /// </summary>
    public sealed class SequenceMockHelper
    {
        private readonly ConcurrentDictionary<string, SequenceMock> sequences = new ConcurrentDictionary<string, SequenceMock>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// First value of a sequence; a random value unless set.
        /// </summary>
        public long StartValue { get; set; } = new Random().Next(1, int.MaxValue);

        public object GetSequenceValue(string databaseName, string schemaName, string sequenceName)
            => GetSequence(databaseName, schemaName, sequenceName).Increment(1);

        public IList<long> GetSequenceValues(string databaseName, string schemaName, string sequenceName, int count)
        {
            var last = GetSequence(databaseName, schemaName, sequenceName).Increment(count);
            return Enumerable.Range(1, count).Select(index => last - count + index).ToList();
        }

        /// <summary>
        /// Forgets all sequences, so each starts again at <see cref="StartValue"/>.
        /// </summary>
        public void Cleanup() => sequences.Clear();

        private SequenceMock GetSequence(string databaseName, string schemaName, string sequenceName)
            => sequences.GetOrAdd(databaseName + "." + schemaName + "." + sequenceName, _ => new SequenceMock(StartValue));
    }
}
