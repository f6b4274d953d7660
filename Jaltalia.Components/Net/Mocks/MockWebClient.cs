/*
 * Stands in for a web client in tests. All instances read and write the same static response,
 * exception and counter properties, so a test calls Reset, sets them, runs the code under test,
 * then reads RequestCount. Each call counts itself first; a pending exception is then thrown once
 * and cleared.
 */
using System;
using System.IO;
using System.Net;

namespace Jaltalia.Net.Mocks
{
    /// <summary>Mock the context of the mock requests.</summary>
    public sealed class MockWebClient : IWebClient
    {
        /// <summary>Gets or sets the value to be returned by the web request.</summary>
        public static string DownloadStringResponse { get; set; }

        /// <summary>Gets or sets the value to be returned by the open stream response.</summary>
        public static Stream OpenReadResponse { get; set; }

        /// <summary>Resets the used instances.</summary>
        public static void Reset()
        {
            // Clearing both pending exceptions and the counter, and putting back an empty string
            // and a new empty stream, returns every instance to the same starting state between
            // tests.
            UploadException = null;
            DownloadException = null;
            RequestCount = 0;
            DownloadStringResponse = string.Empty;
            OpenReadResponse = new MemoryStream();
        }

        /// <inheritdoc />
        public string BaseAddress { get; set; }

        /// <inheritdoc />
        public ICredentials Credentials { get; set; }

        /// <inheritdoc />
        public IWebProxy Proxy { get; set; }

        public static Exception UploadException { get; set; }

        public static Exception DownloadException { get; set; }

        public static int RequestCount { get; set; }

        public string DownloadString(string address)
        {
            // Counting comes before the throw, so a call that fails still adds one to
            // RequestCount.
            RequestCount++;
            ThrowDownloadException();
            return DownloadStringResponse;
        }

        private static void ThrowDownloadException()
        {
            if (DownloadException != null)
            {
                var exception = DownloadException;
                // The exception is cleared before it is thrown, so only one call fails. For
                // example, after DownloadException is set, two DownloadString calls throw once and
                // then return DownloadStringResponse.
                DownloadException = null;
                throw exception;
            }
        }

        public void DownloadFile(string address, string filename)
        {
            // DownloadFile only counts; it writes no file and never throws.
            RequestCount++;
        }

        public byte[] UploadFile(string address, string filename)
        {
            RequestCount++;
            if (UploadException != null)
            {
                var exception = UploadException;
                UploadException = null;
                throw exception;
            }

            return Array.Empty<byte>();
        }

        public Stream OpenRead(System.Uri address)
        {
            RequestCount++;
            // OpenRead shares DownloadException with DownloadString, so one set exception fails
            // whichever of the two runs first.
            ThrowDownloadException();
            return OpenReadResponse;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
