using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Mocks.Internal;

namespace Jaltalia.Data.Server.Mocks
{
   /// <summary>
   /// In-memory sequences for the mock servers, one per database, schema and sequence name, all
   /// starting at <see cref="StartValue"/>.
   /// </summary>
   internal sealed class SequenceMockHelper
   {
      private static readonly Random random = new Random();
      private readonly ConcurrentDictionary<string, SequenceMock> sequences = new ConcurrentDictionary<string, SequenceMock>(StringComparer.OrdinalIgnoreCase);
      private long? startValue;

      /// <summary>The first value of every sequence; a random one until it is set.</summary>
      public long StartValue
      {
         get { lock (random) return startValue ??= random.Next(1, int.MaxValue); }
         set => startValue = value;
      }

      /// <summary>Forgets all sequences, so each starts again at <see cref="StartValue"/>.</summary>
      public void Cleanup() => sequences.Clear();

      public object GetSequenceValue(string databaseName, string schemaName, string sequenceName)
         => GetSequence(databaseName, schemaName, sequenceName).Increment(1);

      public IList<long> GetSequenceValues(string databaseName, string schemaName, string sequenceName, int count)
      {
         var last = GetSequence(databaseName, schemaName, sequenceName).Increment(count);
         return Enumerable.Range(1, count).Select(i => last - count + i).ToList();
      }

      private SequenceMock GetSequence(string databaseName, string schemaName, string sequenceName)
         => sequences.GetOrAdd(databaseName + "." + schemaName + "." + sequenceName, _ => new SequenceMock(StartValue));
   }
}
