/*
 * Serves a fixed string as a read-only UTF-8 stream. GetResponseStream returns the same stream
 * object on every call, so a second read continues from where the first stopped.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;

namespace Jaltalia.Net.Mocks
{
    /// <summary>Mock context web response.</summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Mocking.")]
    public sealed class MockWebResponse : WebResponse
    {
        private readonly Stream responseStream;

        public MockWebResponse(string responseString)
        {
            // A null string makes Encoding.UTF8.GetBytes throw ArgumentNullException here.
            this.responseStream = new MemoryStream(Encoding.UTF8.GetBytes(responseString), writable: false);
        }

        public override long ContentLength { get; set; }

        public override Stream GetResponseStream()
        {
            return this.responseStream;
        }
    }
}
