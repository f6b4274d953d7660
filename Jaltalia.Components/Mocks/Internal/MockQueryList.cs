/*
 * A thread-safe FIFO record of mock queries, each holding a database name, a command and its
 * parameters.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Jaltalia.Mocks.Internal
{
    internal sealed class MockQueryList : ConcurrentQueue<MockQuery>
    {
        internal void Add(string databaseName, string command, IList<object> parameters)
        {
            Enqueue(new MockQuery(databaseName, command, parameters));
        }

        internal MockQuery LastOrDefault()
        {
            // A queue keeps insertion order, so the last array element is the query added most
            // recently. An empty queue yields MockQuery.Empty rather than null.
            return Count <= 0 ? MockQuery.Empty : ToArray()[Count - 1];
        }
    }
}
