/*
 * Wraps the stream that the server returned so consumers can only read it in sequence. Reads pass
 * straight through, while seeking, length, position and writing throw NotSupportedException.
 */
using System;
using System.IO;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Read-only, forward-only view of the stream a data access server replied with; closing it closes
    /// the server's stream.
    /// </summary>
    internal sealed class WrappedServerStream : Stream
    {
        /// <summary>
        /// The wrapper owns this stream, and disposing the wrapper disposes it.
        /// </summary>
        private readonly Stream streamFromServer;

        internal WrappedServerStream(Stream streamFromServer)
        {
            this.streamFromServer = streamFromServer ?? throw new ArgumentNullException(nameof(streamFromServer));
        }

        public override bool CanRead => streamFromServer.CanRead;

        /// <summary>
        /// This is false whatever the inner stream supports, so callers that check CanSeek read
        /// sequentially.
        /// </summary>
        public override bool CanSeek => false;

        public override bool CanWrite => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Returns whatever the server stream returns, including 0 at its end, and adds no
        /// buffering.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count) => streamFromServer.Read(buffer, offset, count);

        public override int ReadByte() => streamFromServer.ReadByte();

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        /// <summary>
        /// The inner stream is disposed only on explicit disposal, not on the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                streamFromServer.Dispose();
            base.Dispose(disposing);
        }
    }
}
