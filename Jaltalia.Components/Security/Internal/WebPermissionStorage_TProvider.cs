using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Messaging;
using System.Web;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Stores permissions in the web session state.
    /// </summary>
    public sealed class WebPermissionStorage<TProvider> : WebPermissionStorageBase where TProvider : PermissionProviderBase, new()
    {
        /// <summary>
        /// Creates the <see cref="PermissionProviderBase"/> instance used to check and store permissions.
        /// </summary>
        protected override PermissionProviderBase CreateProvider()
        {
            // A fresh provider is built per call; the base class decides when to call this and
            // stores the result in the session.
            return new TProvider();
        }
    }
}
