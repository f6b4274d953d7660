/*
 * Reuses one StringBuilder per thread: Acquire hands out the cached builder, cleared, when its
 * capacity is enough, and GetStringAndRelease returns the text and caches the builder again if its
 * capacity is at most 360.
 */
using System.Text;

namespace Jaltalia.Text
{
    /// <summary>
    /// Keeps one <see cref="StringBuilder"/> per thread for reuse by short string building.
    /// </summary>
    public static class StringBuilderCache
    {
        private const int MaxBuilderSize = 360;

        [ThreadStatic]
        private static StringBuilder cachedInstance;

        public static StringBuilder Acquire(int capacity = 16)
        {
            if (capacity <= MaxBuilderSize)
            {
                var builder = cachedInstance;
                if (builder != null && capacity <= builder.Capacity)
                {
                    // The field is emptied first, so a nested Acquire on this thread gets a new
                    // builder rather than this one.
                    cachedInstance = null;
                    builder.Clear();
                    return builder;
                }
            }

            return new StringBuilder(capacity);
        }

        public static string GetStringAndRelease(StringBuilder builder)
        {
            var result = builder.ToString();
            if (builder.Capacity <= MaxBuilderSize)
                cachedInstance = builder;
            return result;
        }
    }
}
