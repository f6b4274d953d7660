/*
 * Caches one writable performance counter per enum type, counter name and instance name, working
 * the names out from the enum's attributes. On a cache miss, Get calls Create, which makes sure
 * the category exists and opens the counter. If Windows refuses, the cached instance wraps null
 * and counts nothing. Dispose removes the instance from the cache, so the next Get for that key
 * builds a new one.
 */
namespace Jaltalia.Diagnostics
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Reflection;

    /// <summary>
    /// A writable performance counter named by an enum member: the enum's
    /// <see cref="JaltaliaPerformanceCategoryAttribute"/> gives the category, the member's
    /// <see cref="JaltaliaPerformanceCounterAttribute"/> the counter. A missing category is created on first
    /// use; where that is not allowed, the counter logs a warning once and counts nothing.
    /// </summary>
    public sealed class JaltaliaPerformanceCounter : IDisposable
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(JaltaliaPerformanceCounter));
        private static readonly ConcurrentDictionary<(Type, string, string), JaltaliaPerformanceCounter> counters =
            new ConcurrentDictionary<(Type, string, string), JaltaliaPerformanceCounter>();
        /// <summary>
        /// Serializes checking for and creating categories, so two threads cannot both try to
        /// create the same one.
        /// </summary>
        private static readonly object createLock = new object();

        private readonly (Type, string, string) key;
        /// <summary>
        /// This is null when the counter could not be opened or after Dispose.
        /// </summary>
        private PerformanceCounter counter;

        private JaltaliaPerformanceCounter((Type, string, string) key, PerformanceCounter counter)
        {
            this.key = key;
            this.counter = counter;
        }

        /// <summary>
        /// Returns the counter of the enum member; the same instance for the same member and instance name
        /// until it is disposed.
        /// </summary>
        public static JaltaliaPerformanceCounter Get<TEnum>(TEnum value, string instanceName = null)
            where TEnum : Enum
        {
            var enumType = typeof(TEnum);
            var category = enumType.GetCustomAttribute<JaltaliaPerformanceCategoryAttribute>(false)
                ?? throw new ArgumentException($"{enumType} has no {nameof(JaltaliaPerformanceCategoryAttribute)}.", nameof(value));
            // Enum.GetName gives null for a value with no named member. The numeric text then acts
            // as the name, GetField finds nothing, and that text becomes the counter name.
            var memberName = Enum.GetName(enumType, value) ?? value.ToString();
            var counterAttribute = enumType.GetField(memberName)?.GetCustomAttribute<JaltaliaPerformanceCounterAttribute>(false);
            var counterName = counterAttribute?.CounterName ?? memberName;
            // Single-instance categories always use an empty instance name and ignore
            // instanceName. Multi-instance ones default to "_Total", so Get(value) gives the key
            // (type, name, "_Total").
            var instance = category.CategoryType == PerformanceCounterCategoryType.MultiInstance ? instanceName ?? "_Total" : string.Empty;

            return counters.GetOrAdd((enumType, counterName, instance), key => new JaltaliaPerformanceCounter(key, Create(category, enumType, counterName, instance)));
        }

        private static PerformanceCounter Create(JaltaliaPerformanceCategoryAttribute category, Type enumType, string counterName, string instanceName)
        {
            try
            {
                lock (createLock)
                {
                    if (!PerformanceCounterCategory.Exists(category.CategoryName))
                        category.Create(enumType);
                }

                // Passing false for readOnly opens the counter for writing, which Increment and
                // Decrement need.
                return new PerformanceCounter(category.CategoryName, counterName, instanceName, false);
            }
            catch (Exception exception) when (exception is InvalidOperationException || exception is UnauthorizedAccessException || exception is System.ComponentModel.Win32Exception || exception is System.Security.SecurityException || exception is PlatformNotSupportedException)
            {
                // Only the listed exception types are caught here; any other failure propagates
                // out of Get.
                logger.Warn($"Performance counter {category.CategoryName}/{counterName} is not available", exception);
                return null;
            }
        }

        public void Increment() => counter?.Increment();

        public void IncrementBy(long value) => counter?.IncrementBy(value);

        public void Decrement() => counter?.Decrement();

        /// <summary>
        /// The key-value pair is removed only while the entry still maps to this instance, so a
        /// newer instance under the same key stays.
        /// </summary>
        public void Dispose()
        {
            ((ICollection<KeyValuePair<(Type, string, string), JaltaliaPerformanceCounter>>)counters).Remove(new KeyValuePair<(Type, string, string), JaltaliaPerformanceCounter>(key, this));
            counter?.Dispose();
            counter = null;
        }
    }
}
