namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Represents permission storage.
    /// </summary>
    public abstract class PermissionStorageBase
    {
        /// <summary>
        /// Gets or sets the permission provider contained in this permission storage.
        /// </summary>
        /// <seealso cref="HasProvider"/>
        protected internal abstract PermissionProviderBase Provider { get; set; }
        /// <summary>
        /// Gets a value indicating whether or not the permission storage contains the permission provider.
        /// </summary>
        /// <seealso cref="Provider"/>
        protected internal abstract bool HasProvider { get; }
        /// <summary>
        /// Captures this instance to ensure that storage is not cleared for next run (sufficient).
        /// </summary>
        protected internal abstract void Capture();
        /// <summary>
        /// Initializes a new implementation of <see cref="PermissionStorageBase"/> class.
        /// </summary>
        protected PermissionStorageBase() { }
    }
}
