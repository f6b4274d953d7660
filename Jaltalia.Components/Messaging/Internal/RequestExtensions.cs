using System.Threading;

namespace Jaltalia.Messaging.Internal
{
    internal static class RequestExtensions
    {
        /// <summary>
        /// Requests that are not cancelable get CancellationToken.None.
        /// </summary>
        internal static CancellationToken CancellationToken(this IRequestBase request) => (request as ICancelableRequest)?.CancellationToken ?? System.Threading.CancellationToken.None;

        /// <summary>
        /// The request as data contract XML, as it is queued for later execution.
        /// </summary>
        internal static string ToXml(this IRequestBase request) => Jaltalia.Serialization.SerializationHelper.ToXml(request);

        /// <summary>
        /// The metadata as data contract XML, stored beside a queued request.
        /// </summary>
        internal static string ToXml(this RequestMetadata metadata) => Jaltalia.Serialization.SerializationHelper.ToXml(metadata);
    }
}
