using System.ComponentModel;
using System.Diagnostics;

namespace Jaltalia.ServiceModel
{
    /// <summary>Describes a session in the client side.</summary>
    [DebuggerDisplay("EndpointId = {EndpointId} ({Name})")]
    public sealed class WcfSessionToken
    {
        /// <summary>
        /// If not null, the endpoint identifier to use in multiple endpoint bindings. Otherwise, a round-robin pattern is used.
        /// </summary>
        private int? endpointId;

        /// <summary>
        /// A shared token with no endpoint. The EndpointId setter ignores writes to it, but
        /// HandleEndpointNotAvailable is not guarded the same way.
        /// </summary>
        public static WcfSessionToken Neutral { get; } = new WcfSessionToken(null);

        /// <summary>
        /// Creates a new WCF session token.
        /// </summary>
        /// <param name="endpointId">
        /// If not null, the endpoint identifier to use in multiple endpoint bindings. Otherwise,
        /// a round-robin pattern is used.
        /// </param>
        public static WcfSessionToken Create(int? endpointId = null)
        {
            return new WcfSessionToken(endpointId);
        }

        private WcfSessionToken(int? endpointId)
        {
            this.endpointId = endpointId;
            // New tokens start as available; nothing sets this back to true later.
            this.WasEndpointAlwaysAvailable = true;
        }

        /// <summary>
        /// An endpoint identifier to use in multiple endpoint bindings. Otherwise, a round-robin pattern
        /// is used.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int? EndpointId
        {
            get { return this.endpointId; }
            set
            {
                // Prevents clients from overriding neutral session token.
                if (this == WcfSessionToken.Neutral)
                {
                    return;
                }

                this.endpointId = value;
            }
        }

        /// <summary>
        /// Notifies the service dispatcher that the current session token is disabling a given endpoint.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void HandleEndpointNotAvailable()
        {
            // Dropping the id returns the token to round-robin selection. The flag stays false for
            // the rest of the token's lifetime.
            this.endpointId = null;
            this.WasEndpointAlwaysAvailable = false;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool WasEndpointAlwaysAvailable { get; private set; }

        private string Name
        {
            // Shown through the DebuggerDisplay attribute.
            get => this == Neutral ? "Neutral" : "Normal";
        }
    }
}
