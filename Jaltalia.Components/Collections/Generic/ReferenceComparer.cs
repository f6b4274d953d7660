using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Jaltalia.Collections.Generic
{
    /// <summary>
    /// Compares by object identity only: equal means the same reference. The order of different objects
    /// (null first, then by identity hash code) is arbitrary but stable.
    /// </summary>
    public sealed class ReferenceComparer<T> : IEqualityComparer<T>, IComparer<T>
    {
        public static ReferenceComparer<T> Default { get; } = new ReferenceComparer<T>();

        private ReferenceComparer()
        {
        }

        public bool Equals(T x, T y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);

        public int Compare(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            var result = RuntimeHelpers.GetHashCode(x).CompareTo(RuntimeHelpers.GetHashCode(y));
            return result != 0 ? result : -1;
        }
    }
}
