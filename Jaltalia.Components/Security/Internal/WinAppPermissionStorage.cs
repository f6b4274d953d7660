using System;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Implements a storage that allows the Collection Manager or other Jaltalia application
    /// to communicate with permission manager in separated app domains.
    /// </summary>
    public sealed class WinAppPermissionStorage : PermissionStorageBase
    {
        private readonly PermissionProviderBase provider;
        /// <summary>
        /// Initializes a new implementation of <see cref="WinAppPermissionStorage"/> class.
        /// </summary>
        /// <param name="provider">The permission provider to start with.</param>
        public WinAppPermissionStorage(PermissionProviderBase provider)
        {
            // The provider is fixed at construction and cannot be null, so HasProvider is always
            // true for this type.
            this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
        }

        /// <summary>
        /// Gets or sets the permission provider contained in this permission storage.
        /// </summary>
        /// <exception cref="InvalidOperationException">(Always)</exception>
        /// <seealso cref="HasProvider"/>
        protected internal sealed override PermissionProviderBase Provider
        {
            get { return this.provider; }
            // Replacing the provider is not supported here; every set throws.
            set { throw new InvalidOperationException(); }
        }
        /// <summary>
        /// Gets a value indicating whether or not the permission storage contains the permission provider.
        /// </summary>
        /// <seealso cref="Provider"/>
        protected internal sealed override bool HasProvider => this.provider != null;
        /// <summary>
        /// Does nothing.
        /// </summary>
        protected internal sealed override void Capture() { }
    }
}
