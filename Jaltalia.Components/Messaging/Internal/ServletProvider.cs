using Jaltalia.Internal;

namespace Jaltalia.Messaging.Internal
{
    /// <summary>
    /// Collects servlets for a request type that has no reply; the private constructor plus
    /// Instance keeps it to one per TRequest.
    /// </summary>
    internal sealed class ServletProvider<TRequest> : ServletProviderBase<IServlet<TRequest>, TRequest>
        where TRequest : IRequestBase
    {
        private ServletProvider()
        {
        }

        /// <summary>Gets the singleton instance of the type.</summary>
        /// <value>The <see cref="ServletProvider{TRequest}"/> instance.</value>
        internal static ServletProvider<TRequest> Instance { get; } = new();
    }
}
