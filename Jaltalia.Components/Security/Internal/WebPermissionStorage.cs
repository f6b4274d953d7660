using System.Runtime.Remoting.Messaging;
using System.Web;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Stores permissions in the web session state.
    /// </summary>
    public static class WebPermissionStorage
    {
        /// <summary>
        /// The security provider session key.
        /// </summary>
        public const string ProviderSessionKey = "WebPermissionStorage_PermissionProvider";

        /// <summary>
        /// Resets the stored permissions by clearing the security provider instance.
        /// </summary>
        public static void Reset()
        {
            // Clears both the session entry and the captured key for this logical call flow, so
            // neither lookup finds the old provider.
            HttpContext.Current.Session.Remove(ProviderSessionKey);
            // Clearing only the call-context key leaves the captured cache entry to be held weakly
            // until collected.
            CallContext.LogicalSetData(ProviderSessionKey, null);
        }
    }
}
