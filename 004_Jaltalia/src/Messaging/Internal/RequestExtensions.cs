using System.Threading;

namespace Jaltalia.Messaging.Internal
{
    internal static class RequestExtensions
    {
        /// <summary>
        /// Requests that are not cancelable get CancellationToken.None.
        /// </summary>
        internal static CancellationToken CancellationToken(this IRequestBase request) => (request as ICancelableRequest)?.CancellationToken ?? System.Threading.CancellationToken.None;
    }
}
