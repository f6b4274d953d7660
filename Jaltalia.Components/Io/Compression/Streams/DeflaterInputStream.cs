using System.IO;
using System.IO.Compression;

namespace Jaltalia.Io.Compression.Streams
{
    /// <summary>
    ///     Provides a read stream that deflates its input stream while it is read (the counterpart of reading
    ///     through a decompressing <see cref="DeflateStream" />).
    /// </summary>
    public sealed class DeflaterInputStream : CompressionReadStreamBase
    {
        public DeflaterInputStream(Stream baseInputStream, int bufferSize = 65536) : base(baseInputStream, bufferSize)
        {
        }

        protected sealed override Stream CreateZipStream() => new DeflateStream(this, CompressionMode.Compress, true);
    }
}
