using Jaltalia.Io;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Jaltalia
{
    /// <summary>
    /// Provides a set of extension methods for <see cref="Stream"/> type.
    /// </summary>
    public static class StreamExtensions
    {
        /// <summary>
        /// Copies content of stream to another.
        /// </summary>
        /// <param name="target">The target stream.</param>
        /// <param name="source">The source stream.</param>
        /// <param name="bufferSize">The size of buffer.</param>
        /// <param name="callback">The <see cref="BytesAlreadyReceivedCallback"/> method.</param>
        public static void Write(this Stream target, Stream source, int bufferSize, BytesAlreadyReceivedCallback? callback)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // The pooled buffer may be larger than requested; reads use bufferSize, so the extra
            // space is never touched.
            byte[] buffer = IoHelper.Rent<byte>(bufferSize);
            try
            {
                for (int bytesRead, bytesAlreadyReceived = 0; ;)
                {
                    bytesRead = source.Read(buffer, 0, bufferSize);
                    if (bytesRead == 0)
                    {
                        return;
                    }

                    target.Write(buffer, 0, bytesRead);
                    bytesAlreadyReceived += bytesRead;
                    // The callback receives the running total copied so far, not the size of this
                    // block.
                    callback?.Invoke(bytesAlreadyReceived);
                }
            }
            finally
            {
                // The buffer is returned even when a read or write throws.
                IoHelper.Return(buffer, true);
            }
        }

        /// <summary>
        /// Copies content of stream to another.
        /// </summary>
        /// <param name="target">The target stream.</param>
        /// <param name="source">The source stream.</param>
        public static void Write(this Stream target, Stream source) => Write(target, source, 65536, null);

        /// <summary>
        /// Copies content of stream to another.
        /// </summary>
        /// <param name="target">The target stream.</param>
        /// <param name="value">The source data.</param>
        public static void Write(this Stream target, byte[] value)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            target.Write(value, 0, value.Length);
        }

        /// <summary>
        /// Converts stream to <see cref="byte"/> array.
        /// </summary>
        /// <param name="stream">The source stream.</param>
        /// <returns>An array of <see cref="byte"/>.</returns>
        public static byte[] ToArray(this Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // A MemoryStream is copied out whole regardless of Position; other streams are read
            // from their current position to the end.
            if (stream is MemoryStream memoryStream)
            {
                return memoryStream.ToArray();
            }

            using MemoryStream output = new();
            stream.CopyTo(output);
            return output.ToArray();
        }

        internal static string AsString(this MemoryStream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The caller's position is restored in finally, on both the success and the fallback
            // path.
            long currentPosition = stream.Position;
            stream.Position = 0;
            try
            {
                using DeflateStream deflateStream = new(stream, CompressionMode.Decompress, true);
                using MemoryStream output = IoHelper.CreateRecyclableMemoryStream(nameof(AsString), (int)stream.Length * 2);
                deflateStream.CopyTo(output);
                // GetBuffer avoids a copy; Position marks the end of the written bytes, since the
                // buffer may be longer.
                return Encoding.UTF8.GetString(output.GetBuffer(), 0, (int)output.Position);
            }
            catch (InvalidDataException)
            {
                // Data that is not deflate data is shown as hex of the whole raw stream instead.
                return ToHexString(stream.ToArray());
            }
            finally
            {
                stream.Position = currentPosition;
            }
        }

        private static string ToHexString(byte[] value)
        {
            StringBuilder result = new(value.Length * 2);
            for (int i = 0; i < value.Length; i++)
            {
                string s = value[i].ToString("X", CultureInfo.InvariantCulture);
                // Single-digit bytes are padded, so each byte takes two characters; e.g. 0x0A
                // becomes "0A".
                if (s.Length == 1)
                {
                    _ = result.Append('0');
                }

                _ = result.Append(s);
            }

            return result.ToString();
        }
    }
}
