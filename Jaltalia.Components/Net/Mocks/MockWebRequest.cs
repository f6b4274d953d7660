/*
 * Fake WebRequest driven by static properties shared across instances. GetResponse counts the
 * call, then throws and clears a pending ResponseException once. Otherwise it wraps ResponseString
 * in a new MockWebResponse.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Jaltalia.Net.Mocks
{
    /// <summary>A mock <see cref="WebRequest"/>.</summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Mocking.")]
    public sealed class MockWebRequest : WebRequest
    {
        private static System.Exception responseException;

        public static string ResponseString { get; set; }

        public static int RequestCount { get; set; }

        public static System.Exception ResponseException
        {
            get => responseException;

            set
            {
                responseException = value;
                // Setting an exception also replaces ResponseString. After that one throw, later
                // calls return the text "exception" until ResponseString is set again. Setting
                // null leaves the text unchanged.
                if (value != null)
                {
                    ResponseString = "exception";
                }
            }
        }

        public override WebResponse GetResponse()
        {
            RequestCount++;
            if (ResponseException != null)
            {
                var exception = ResponseException;
                // Clearing through the property with null keeps whatever ResponseString holds.
                ResponseException = null;
                throw exception;
            }

            return new MockWebResponse(ResponseString);
        }

        public override ICredentials? Credentials { get; set; }

        public override IWebProxy Proxy { get; set; }

        public override string? ContentType { get; set; }

        public override string Method { get; [param: AllowNull] set; }

        public static void Reset()
        {
            ResponseException = null;
            RequestCount = 0;
            ResponseString = string.Empty;
        }
    }
}
