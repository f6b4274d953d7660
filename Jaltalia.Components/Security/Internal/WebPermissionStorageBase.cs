using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Remoting.Messaging;
using System.Web;
using Jaltalia.Collections.Concurrent;
using Jaltalia.Diagnostics;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Stores permissions in the web session state.
    /// </summary>
    public abstract partial class WebPermissionStorageBase : PermissionStorageBase
    {
        /// <summary>
        /// Providers captured for background work, keyed by session ID, so they can be found when
        /// no session is reachable.
        /// </summary>
        private readonly ICacheDictionary<string, PermissionProviderBase> capturedProviders = new WeakReferenceCache<string, PermissionProviderBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="WebPermissionStorageBase"/> class.
        /// </summary>
        protected WebPermissionStorageBase()
        {
            // Construction outside a web request is refused, because every lookup below reads the
            // current session.
            if (HttpContext.Current == null)
                throw new NotSupportedException(JaltaliaErrors.InvalidHttpContext);
        }

        /// <summary>
        /// Creates the <see cref="PermissionProviderBase"/> instance used to check and store permissions.
        /// </summary>
        protected abstract PermissionProviderBase CreateProvider();

        /// <summary>
        /// Gets or sets the <see cref="PermissionProviderBase"/> instance used to check and store permissions.
        /// </summary>
        protected internal sealed override PermissionProviderBase Provider
        {
            get
            {
                // The session provider wins over a captured one, and may be created here on first
                // use.
                if (TryGetHttpContextProvider(out var httpContextProvider, true))
                    return httpContextProvider;
                // Falls back to a provider captured earlier, for code running where the session
                // cannot be read.
                if (TryGetCapturedProvider(out var capturedProvider))
                    return capturedProvider;

                return null;
            }
            // Setting null stores null in the session, so the next get builds a new provider.
            set => HttpContext.Current.Session[WebPermissionStorage.ProviderSessionKey] = value;
        }

        /// <summary>
        /// Checks for an active permission provider instance.
        /// </summary>
        protected internal sealed override bool HasProvider => HasHttpContextProvider || HasCapturedProvider;

        /// <summary>
        /// Checks for an active HTTP context permission provider instance.
        /// </summary>
        private bool HasHttpContextProvider => TryGetHttpContextProvider(out _, canCreate: false);

        /// <summary>
        /// Gets the <see cref="PermissionProviderBase"/> instance from the HTTP context.
        /// </summary>
        protected virtual bool TryGetHttpContextProvider([NotNullWhen(true), MaybeNullWhen(false)] out PermissionProviderBase provider, bool canCreate)
        {
            provider = null;
            // No request or no session, as on a worker thread, means no session provider can be
            // found or created.
            if (HttpContext.Current?.Session == null)
                return false;

            provider = HttpContext.Current.Session[WebPermissionStorage.ProviderSessionKey] as PermissionProviderBase;
            if (provider != null)
                return true;

            // Callers that only test for existence pass false, so checking never creates a
            // provider.
            if (!canCreate)
                return false;

            // The provider is built outside the lock so a slow constructor does not hold the
            // session lock.
            var localProvider = CreateProvider();
            lock (HttpContext.Current.Session.SyncRoot)
            {
                // Checks again under the lock: a parallel request on the same session may have
                // stored one first, and that one is kept while ours is dropped.
                provider = HttpContext.Current.Session[WebPermissionStorage.ProviderSessionKey] as PermissionProviderBase;
                if (provider == null)
                    HttpContext.Current.Session[WebPermissionStorage.ProviderSessionKey] = provider = localProvider;
            }

            return true;
        }

        /// <summary>
        /// Checks for a captured <see cref="PermissionProviderBase"/> instance.
        /// </summary>
        private bool HasCapturedProvider => TryGetCapturedProvider(out _);

        /// <summary>
        /// Captures the security provider.
        /// </summary>
        protected internal sealed override void Capture()
        {
            // Reading Provider can create a session provider, so capturing also sets one up.
            var provider = Provider;
            if (provider == null)
                return;

            // Store the captured provider
            var sessionId = HttpContext.Current.Session.SessionID;
            // TryAdd keeps an existing entry for the session, so a second capture does not replace
            // the first provider.
            capturedProviders.TryAdd(sessionId, provider);

            // Store the capture key in the call context so it is insulated and thread safe
            CallContext.LogicalSetData(WebPermissionStorage.ProviderSessionKey, sessionId);
        }
    }
}
