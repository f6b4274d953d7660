/*
 * A thread-safe counter that hands out blocks of sequence numbers.
 */
using System.Threading;

namespace Jaltalia.Mocks.Internal
{
    internal sealed class SequenceMock
    {
        private long value;

        internal SequenceMock(long startValue)
        {
            // Starting one below makes the first Increment(1) return startValue. With a start of
            // 100, Increment(1) gives 100 and a later Increment(5) gives 105, the top of the block
            // 101–105.
            value = startValue - 1;
        }

        internal long Increment(int count)
        {
            return Interlocked.Add(ref value, count);
        }
    }
}
