/*
 * Adapts a non-generic IEnumerator to IEnumerator<T>, casting each Current to T and forwarding
 * MoveNext and Reset. Dispose is passed on only when the wrapped enumerator is disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jaltalia.Collections.Generic
{
    public sealed class EnumeratorWrapper<T> : IEnumerator<T>
    {
        private readonly IEnumerator enumerator;
        public EnumeratorWrapper(IEnumerator enumerator)
        {
            this.enumerator = enumerator ?? throw new ArgumentNullException(nameof(enumerator));
        }

        /// <summary>
        /// The enumerator is taken from the enumerable at once and owned by this wrapper from then
        /// on.
        /// </summary>
        public EnumeratorWrapper(IEnumerable enumerable)
            : this(JaltaliaAssert.IsNotNull(enumerable, nameof(enumerable)).GetEnumerator())
        {
        }
        #region Implementation of IEnumerator<out T>

        /// <summary>
        /// Throws InvalidCastException when an element is not a T.
        /// </summary>
        T IEnumerator<T>.Current => (T)this.enumerator.Current;

        public void Dispose()
        {
            if (this.enumerator is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

        #endregion

        #region Implementation of IEnumerator

        object? IEnumerator.Current => this.enumerator.Current;

        bool IEnumerator.MoveNext() => this.enumerator.MoveNext();

        void IEnumerator.Reset()
        {
            this.enumerator.Reset();
        }

        #endregion
    }
}
