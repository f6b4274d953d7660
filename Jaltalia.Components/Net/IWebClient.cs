using System;
using System.IO;
using System.Net;

namespace Jaltalia.Net
{
    public interface IWebClient : IDisposable
    {
        string BaseAddress { get; set; }
        ICredentials Credentials { get; set; }
        /// <summary>
        /// address may be relative to BaseAddress.
        /// </summary>
        string DownloadString(string address);
        void DownloadFile(string address, string filename);
        byte[] UploadFile(string address, string filename);
        IWebProxy Proxy { get; set; }

        /// <summary>
        /// just to satisfy soap operation signature castable to WebApplication.WmsService e.g.
        /// </summary>
        /// <remarks>
        /// overload is required, because address could also be a relative path, that needs to be combined with base url
        /// </remarks>
        Stream OpenRead(Uri address);
    }
}
