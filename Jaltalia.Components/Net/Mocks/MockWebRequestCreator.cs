using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Jaltalia.Net.Mocks
{
    /// <summary>Creates the mocked web requests.</summary>
    /// <remarks>
    /// Use this request creator when testing code found on base class <see cref="WebRequest" />.
    /// </remarks>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable",
        Justification = "Mocking.")]
    public sealed class MockWebRequestCreator : IWebRequestCreate
    {
        /// <summary>
        /// The uri is ignored; every request shares the static settings and counter of
        /// MockWebRequest.
        /// </summary>
        public WebRequest Create(Uri uri)
        {
            return new MockWebRequest();
        }
    }
}
