using Jaltalia.Internal;

namespace Jaltalia.Messaging.Internal
{
    /// <summary>
    /// Counterpart for requests with a reply, keyed by the TRequest and TReply pair.
    /// </summary>
    internal sealed class ServletProvider<TRequest, TReply> : ServletProviderBase<IServlet<TRequest, TReply>, TRequest>
        where TRequest : IRequestBase
    {
        private ServletProvider()
        {
        }

        /// <summary>Gets the singleton instance of the type.</summary>
        /// <value>The <see cref="ServletProvider{TRequest, TReply}"/> instance.</value>
        internal static ServletProvider<TRequest, TReply> Instance { get; } = new();
    }
}
