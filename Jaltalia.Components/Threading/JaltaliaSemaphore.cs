namespace Jaltalia.Threading
{
    using System.Threading;

    /// <summary>
    /// Counting semaphore that limits concurrent users of a pool to its size.
    /// </summary>
    public sealed class JaltaliaSemaphore : SemaphoreSlim
    {
        public JaltaliaSemaphore(int maximumCount) : base(maximumCount, maximumCount)
        {
        }
    }
}
