using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Jaltalia.Io;

namespace Jaltalia.Security.Cryptography.Internal
{
    /// <summary>
    /// Base class for some of the <see cref="HashAlgorithm"/> implementations.
    /// </summary>
    /// <typeparam name="THashAlgorithm">The <see cref="Type"/> of the class derived from <see cref="HashAlgorithm"/>.</typeparam>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class HashBase<THashAlgorithm> : IDisposable 
        where THashAlgorithm : HashAlgorithm
    {
        private static readonly byte[] falseBuffer = new byte[1];
        private static readonly byte[] trueBuffer = new byte[] { 1 };

        /// <summary>
        /// Each instance owns one algorithm for the step-by-step Add and Finish calls, and releases
        /// it in Dispose.
        /// </summary>
        private readonly THashAlgorithm algorithm = Create();

        private bool wasDisposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="HashBase{THashAlgorithm}"/> class.
        /// </summary>
        protected HashBase()
        {
        }

        /// <summary>
        /// Finds the type's public static parameterless Create method by reflection. Its result
        /// must be an instance of THashAlgorithm, or EnsureIs rejects it.
        /// </summary>
        private static THashAlgorithm Create()
        {
            var type = typeof(THashAlgorithm);

            // The base type's own Create picks a default algorithm, so the fingerprint would not
            // be tied to a named algorithm; that case is refused.
            if (type == typeof(HashAlgorithm))
            {
                throw new NotSupportedException(JaltaliaErrors.MethodCannotBeCalledOnBaseType.FormatWith(type.FullName));
            }

            var method = type.GetMethod("Create", BindingFlags.Public | BindingFlags.Static, null, Array.Empty<Type>(), null);
            var result = method?.Invoke(null, Array.Empty<object>());

            return JaltaliaAssert.EnsureIs<THashAlgorithm>(result);
        }

        /// <summary>
        /// Two lowercase hex digits per byte, so a 32-byte hash becomes a 64-character string.
        /// </summary>
        private static string ToString(byte[] hash)
        {
            var sb = new StringBuilder(2 * hash.Length);

            foreach (var item in hash)
            {
                sb.Append(item.ToString("x2", CultureInfo.InvariantCulture));
            }

            return sb.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Creates a hash of the given data.
        /// </summary>
        /// <param name="value">The data you'd like to be hashed.</param>
        /// <returns>The hash as string.</returns>
        public static string Get(byte[] value)
        {
            using var hash = Create();

            return ToString(hash.ComputeHash(value));
        }

        /// <summary>
        /// Creates a hash of the given data.
        /// </summary>
        /// <param name="value">The data you'd like to be hashed.</param>
        /// <param name="encoding">The text encoding you'd like to use.</param>
        /// <returns>The hash as string.</returns>
        public static string Get(string value, Encoding encoding)
        {
            // Checked here because the encoding is used before any other call could reject it.
            if (encoding == null)
            {
                throw new ArgumentNullException(nameof(encoding));
            }

            return Get(encoding.GetBytes(value));
        }

        /// <summary>
        /// Creates a hash of the given file.
        /// </summary>
        /// <param name="filename">The file which should be hashed.</param>
        /// <returns>The hash as string.</returns>
        public static string Get(string filename)
        {
            // The file stream is closed once hashing ends, even when it fails.
            using var stream = File.OpenRead(filename);

            return Get(stream);
        }

        /// <summary>
        /// Creates a hash of the given stream.
        /// </summary>
        /// <param name="stream">The stream which should be hashed.</param>
        /// <returns>The hash as string.</returns>
        public static string Get(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            using var hash = Create();

            return ToString(hash.ComputeHash(stream));
        }

        /// <summary>
        /// Creates a hash of the given streams.
        /// </summary>
        /// <param name="streams">The streams which should be hashed in the given order.</param>
        /// <returns>The hash as string.</returns>
        public static string Get(IEnumerable<Stream> streams)
        {
            if (streams == null)
            {
                throw new ArgumentNullException(nameof(streams));
            }

            using var hash = Create();
            // Only bytesRead bytes of each read are hashed, so leftover data in the pooled buffer
            // never reaches the hash.
            var buffer = IoHelper.Rent<byte>(4096);

            try
            {
                int bytesRead;

                // Streams are read from their current position to the end, in order, as one
                // continuous input. They are not disposed here.
                foreach (var stream in streams)
                {
                    while ((bytesRead = stream.Read(buffer, 0, 4096)) > 0)
                    {
                        hash.TransformBlock(buffer, 0, bytesRead, null, 0);
                    }
                }

                // An empty final block completes the hash after all streams have been fed in.
                hash.TransformFinalBlock(buffer, 0, 0);

                return ToString(hash.Hash);
            }
            finally
            {
                // Returned in finally so the buffer goes back to the pool even when a read throws.
                IoHelper.Return(buffer, true);
            }
        }

        /// <summary>
        /// Adds the given data to the calculation of the hash.
        /// </summary>
        /// <param name="data">The data which should be added.</param>
        /// <returns>The current instance.</returns>
        public HashBase<THashAlgorithm> Add(byte[] data)
        {
            JaltaliaAssert.EnsureNotNull(data, nameof(data));

            algorithm.TransformBlock(data, 0, data.Length, null, 0);

            return this;
        }

        /// <summary>
        /// Adds the given data to the calculation of the hash.
        /// </summary>
        /// <param name="data">The data which should be added.</param>
        /// <param name="encoding">The <see cref="Encoding"/> of the string. If <c>null</c> then <see cref="EncodingExtensions.Utf8NoBom"/> is used.</param>
        /// <returns>The current instance.</returns>
        public HashBase<THashAlgorithm> Add(string data, Encoding encoding = default)
        {
            // Null and empty strings add nothing, so Add(null), Add("") and no call at all give
            // the same fingerprint. Values are joined with no length or type marker, so "ab"
            // equals "a" followed by "b".
            if (data.IsNullOrEmpty())
            {
                return this;
            }

            (byte[] buffer, var length) = JaltaliaAssert
                .EnsureNotNull(encoding ?? EncodingExtensions.Utf8NoBom)
                .GetBufferedBytes(JaltaliaAssert.EnsureNotNull(data), 0);

            try
            {
                algorithm.TransformBlock(buffer, 0, length, null, 0);
            }
            finally
            {
                // The encoded bytes come from a pooled buffer. Only the first length bytes are
                // hashed, and the buffer goes back to the pool even when hashing throws.
                IoHelper.Return(buffer, true);
            }

            return this;
        }

        /// <summary>
        /// Adds the given data to the calculation of the hash.
        /// </summary>
        /// <param name="data">The data which should be added.</param>
        /// <returns>The current instance.</returns>
        public HashBase<THashAlgorithm> Add(long? data)
        {
            // A null number adds nothing, the same as not calling Add.
            if (data == null)
            {
                return this;
            }

            var buffer = IoHelper.Rent<byte>(8);

            try
            {
                // Writes the value in the machine's native byte order, so the fingerprint of a
                // number depends on the platform's endianness. Only the first 8 bytes are hashed,
                // whatever length the rented array has.
                Unsafe.As<byte, long>(ref buffer[0]) = data.Value;

                algorithm.TransformBlock(buffer, 0, 8, null, 0);
            }
            finally
            {
                IoHelper.Return(buffer, true);
            }

            return this;
        }

        /// <summary>
        /// Adds the given data to the calculation of the hash.
        /// </summary>
        /// <param name="data">The data which should be added.</param>
        /// <returns>The current instance.</returns>
        public HashBase<THashAlgorithm> Add(bool? data)
        {
            // A null flag adds nothing. True and false each add one byte, taken from the shared
            // static arrays, which are never written to.
            if (data == null)
            {
                return this;
            }

            algorithm.TransformBlock(data == true ? trueBuffer : falseBuffer, 0, 1, default, 0);

            return this;
        }

        /// <summary>
        /// Returns the hash as string.
        /// </summary>
        /// <returns>The hash as string.</returns>
        public string Finish()
        {
            // Completes the hash with all data added so far.
            algorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);

            return ToString(JaltaliaAssert.EnsureNotNull(algorithm.Hash));
        }

        /// <summary>
        /// Releases all resources used by this <see cref="HashBase{THashAlgorithm}"/>.
        /// </summary>
        /// <param name="disposing">A value indicating whether or not to dispose managed resources as well.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing, so the algorithm is disposed at most once.
            if (wasDisposed)
            {
                return;
            }

            if (disposing)
            {
                algorithm.Dispose();
            }

            wasDisposed = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
