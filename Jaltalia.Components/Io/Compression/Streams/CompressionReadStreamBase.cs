/*
 * Turns a readable input stream into a readable stream of compressed bytes. In the constructor, a
 * background task starts reading the base input and writing it through a compressor stream
 * supplied by the subclass. That compressor writes into this stream, where readers take the data.
 * The compressor is flushed at each progress step so readers get output as it is produced. Close
 * waits for the task, then closes the buffer, the compressor and the input.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia.Io.Compression.Streams
{
    /// <summary>
    ///     Serves as a base class for the compression streams (and so can also be used to build custom compression
    ///     streams).
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class CompressionReadStreamBase : ParallelReadWriteStream
    {
        private readonly Stream    baseInputStream;
        private readonly Task      compressTask;
        private          Stream    zipStream;
        /// <summary>
        /// Created once, on first access, which happens on the compression task.
        /// </summary>
        private Stream ZipStream => LazyInitializer.EnsureInitialized(ref zipStream, CreateZipStream);

        protected CompressionReadStreamBase(Stream baseInputStream, int bufferSize) : base(bufferSize)
        {
            if (baseInputStream == null)
            {
                throw new ArgumentNullException(nameof(baseInputStream));
            }

            if (!baseInputStream.CanRead)
            {
                throw new ArgumentException("Must support reading", nameof(baseInputStream));
            }

            this.baseInputStream = baseInputStream;
            // Compression starts at construction, so reading can begin at once and runs alongside
            // it.
            compressTask         = Task.Run(() => Compress());
        }

        /// <summary>
        /// Creates the concrete <see cref="Stream"/> implementation.
        /// </summary>
        protected abstract Stream CreateZipStream();

        private void Compress()
        {
            ZipStream.Write(baseInputStream, BufferSize, CompressionProgressed);
            ZipStream.Close();
            // Set only after the compressor is closed, so its trailing bytes are written before
            // readers see the end.
            IsWriteCompleted = true;
        }

        private void CompressionProgressed(int bytesAlreadyReceived) => ZipStream.Flush();

        public sealed override void Close()
        {
            // Blocks until all input has been compressed. An exception from Compress comes out
            // here as AggregateException, and the streams below are then left unclosed.
            compressTask.Wait();
            base.Close();
            zipStream?.Close();
            baseInputStream.Close();
        }
    }
}
