/*
 * Produces real network clients. Each CreateClient call returns a new private subclass of
 * System.Net.WebClient that meets IWebClient through explicit interface members. Each of these
 * forwards straight to the inherited WebClient member of the same name. Callers holding only
 * IWebClient therefore get the framework's behaviour and exceptions, with nothing added.
 */
using System.IO;
using System.Net;

namespace Jaltalia.Net
{
    /// <summary>A simple <see cref="IWebClient"/> factory.</summary>
    public sealed class WebFactory : IWebFactory
    {
        public IWebClient CreateClient()
        {
            return new DefaultWebClient();
        }

        private sealed class DefaultWebClient : WebClient, IWebClient
        {
            /// <inheritdoc />
            string IWebClient.BaseAddress
            {
                // Inside the explicit implementation, this.BaseAddress resolves to WebClient's own
                // public property, not back to this accessor, so there is no recursion.
                get => this.BaseAddress;
                set => this.BaseAddress = value;
            }

            /// <inheritdoc />
            ICredentials IWebClient.Credentials
            {
                get => this.Credentials;
                set => this.Credentials = value;
            }

            /// <inheritdoc />
            IWebProxy IWebClient.Proxy
            {
                get => this.Proxy;
                set => this.Proxy = value;
            }

            /// <inheritdoc />
            string IWebClient.DownloadString(string address)
            {
                return this.DownloadString(address);
            }

            /// <inheritdoc />
            void IWebClient.DownloadFile(string address, string filename)
            {
                this.DownloadFile(address, filename);
            }

            /// <inheritdoc />
            byte[] IWebClient.UploadFile(string address, string filename)
            {
                return this.UploadFile(address, filename);
            }

            /// <inheritdoc />
            Stream IWebClient.OpenRead(System.Uri address)
            {
                return this.OpenRead(address);
            }
        }
    }
}
