/*
 * Reads a sequence that may fail part-way through. After each failure of an expected exception
 * type it restarts the sequence from the beginning and skips items whose keys were already
 * returned, so each key is yielded at most once. ReadValues drives the loop, while TryGetValue
 * advances one step, classifies the result and records expected exceptions in a list shared with
 * the Exceptions property. The key set and the exception list are cleared when a read begins, so
 * one reader should not be enumerated twice at once. Unexpected exceptions propagate, and too many
 * expected ones end the read with an AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Diagnostics;

namespace Jaltalia.Collections.Generic
{
    public sealed class FaultTolerantEnumerableReader<TKey, TValue>
    {
        /// <summary>
        /// Used until a caller sets MaxExceptions.
        /// </summary>
        private const int DefaultMaxExceptions = 20;
        private readonly Func<IEnumerable<TValue>> sourceFactory;
        /// <summary>
        /// Keys already yielded in the current read; they let a restarted source skip the items it
        /// produced before the failure.
        /// </summary>
        private readonly HashSet<TKey> retrievedKeys = new HashSet<TKey>();

        private readonly List<Exception> exceptions = new List<Exception>();

        private readonly Func<TValue, TKey> keySelector;
        private readonly Type[] expectedExceptionTypes;

        /// <summary>
        /// Every entry of expectedExceptionTypes must be Exception or a subclass of it; passing
        /// none throws ArgumentNullException.
        /// </summary>
        public FaultTolerantEnumerableReader(Func<IEnumerable<TValue>> sourceFactory, Func<TValue, TKey> keySelector, params Type[] expectedExceptionTypes)
        {
            if (expectedExceptionTypes.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(expectedExceptionTypes));
            }

            foreach (Type type in expectedExceptionTypes)
            {
                if (!typeof(Exception).IsAssignableFrom(type))
                {
                    throw new ArgumentOutOfRangeException(nameof(expectedExceptionTypes));
                }
            }
            this.sourceFactory = sourceFactory ?? throw new ArgumentNullException(nameof(sourceFactory));
            this.keySelector = keySelector ?? throw new ArgumentNullException(nameof(keySelector));
            this.expectedExceptionTypes = expectedExceptionTypes;
            this.MaxExceptions = DefaultMaxExceptions;
        }

        #region Private Methods

        private IEnumerator<TValue> CreateEnumerator()
        {
            // Invoked again after each failure, so the factory must supply a fresh sequence every
            // time.
            IEnumerable<TValue> source = this.sourceFactory.Invoke();
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            return source.GetEnumerator();
        }

        public IEnumerable<TValue> ReadValues()
        {
            // Runs when enumeration starts, not when ReadValues is called, because this method is
            // an iterator.
            this.exceptions.Clear();
            this.retrievedKeys.Clear();

            IEnumerator<TValue> enumerator = this.CreateEnumerator();
            try
            {
                bool done = false;
                while (!done)
                {
                    TryGetValueResult result = this.TryGetValue(enumerator, out TValue value);
                    switch (result)
                    {
                        case TryGetValueResult.ValueRetrieved:
                            yield return value;
                            break;
                        case TryGetValueResult.Duplicate:
                            continue;
                        // Example: with MaxExceptions at 20, the read survives 20 expected
                        // failures and throws on the 21st, since the test is strictly greater.
                        case TryGetValueResult.Exception:
                            if (this.exceptions.Count > this.MaxExceptions)
                            {
                                throw new AggregateException(this.exceptions);
                            }
                            // Restart from the beginning. If A and B were yielded before the
                            // failure, the new enumerator's A and B come back as duplicates and
                            // are skipped, and C is the next value yielded.
                            enumerator.Dispose();
                            enumerator = this.CreateEnumerator();
                            break;
                        case TryGetValueResult.Done:
                            done = true;
                            break;
                        default:
                            throw BasicExceptionBuilder.SwitchClauseDefaultError(result);
                    }
                }
            }
            finally
            {
                // Disposes whichever enumerator is current, including when the caller stops early.
                enumerator.Dispose();
            }
        }

        private TryGetValueResult TryGetValue(IEnumerator<TValue> enumerator, out TValue nextValue)
        {
            nextValue = default;
            bool moved;
            try
            {
                moved = enumerator.MoveNext();
            }
            catch (Exception exception)
            {
                // Every exception is logged, expected or not, before it is classified.
                logger.Warn(nameof(this.TryGetValue), exception);
                foreach (Type expectedType in this.expectedExceptionTypes)
                {
                    // Matches an expected type or any subclass of it.
                    if (expectedType.IsAssignableFrom(exception.GetType()))
                    {
                        this.exceptions.Add(exception);
                        return TryGetValueResult.Exception;
                    }
                }
                // Unexpected exceptions are rethrown with their stack trace intact.
                throw;
            }
            if (!moved)
            {
                return TryGetValueResult.Done;
            }

            nextValue = enumerator.Current;
            // HashSet.Add returns false for a key already seen under the set's default equality.
            if (!this.retrievedKeys.Add(this.keySelector.Invoke(nextValue)))
            {
                return TryGetValueResult.Duplicate;
            }
            return TryGetValueResult.ValueRetrieved;
        }
        #endregion

        public int MaxExceptions { get; set; }

        /// <summary>
        /// Select returns a lazy view, so callers see later additions but cannot reach the list
        /// itself.
        /// </summary>
        public IEnumerable<Exception> Exceptions => this.exceptions.Select(exception => exception);

        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(FaultTolerantEnumerableReader<TKey, TValue>));

        enum TryGetValueResult
        {
            ValueRetrieved,
            Duplicate,
            Exception,
            Done
        }
    }
}
