/*
 * Wraps an array so that leaving a using block zeroes its elements; the AES code wraps key, IV,
 * text and cipher buffers this way, and copies of this struct share one array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jaltalia.Security.Cryptography.Internal
{
    internal readonly struct ArrayClearer<T> : IDisposable, IEnumerable<T>
    {
        internal T[] Content { get; }
        internal Int32 Length => this.Content?.Length ?? 0;
        public ArrayClearer(T[] content)
        {
            this.Content = content;
        }
        
        public void Dispose() => ArrayClearer<T>.Execute(this.Content);
        
        /// <summary>
        /// Null is ignored; otherwise every element is reset to its default, e.g. zero for bytes.
        /// </summary>
        public static void Execute(T[] content)
        {
            if (content == null) { return; }
            Array.Clear(content, 0, content.Length);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => ((IEnumerable<T>)this.Content).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => this.Content.GetEnumerator();

        public static implicit operator T[] (ArrayClearer<T> wrapper) => wrapper.Content;
    }
}
