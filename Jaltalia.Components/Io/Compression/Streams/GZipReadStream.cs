using System.IO;
using System.IO.Compression;

namespace Jaltalia.Io.Compression.Streams
{
    /// <summary>
    ///     Provides a read stream for compressing files with the GZip compression method.
    ///     <para />
    ///     The <see cref="Stream.Read(byte[],int,int)" /> method can be called immediately. Each call to
    ///     <see cref="Stream.Read(byte[],int,int)" /> will return a maximum of <paramref name="bufferSize" /> bytes.
    ///     <para />
    ///     Internally a task is used to read and compress the input stream.
    /// </summary>
    public sealed class GZipReadStream : CompressionReadStreamBase
    {
        public
            GZipReadStream(Stream baseInputStream, int bufferSize = 65536) : base(baseInputStream, bufferSize)
        {
        }

        /// <summary>
        /// GZip writes its output into this stream. leaveOpen is true, so closing the GZip stream
        /// in Compress does not close this stream while readers still consume it.
        /// </summary>
        protected sealed override Stream CreateZipStream() => new GZipStream(this, CompressionMode.Compress, true);
    }
}
