using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Security.Internal
{
    /// <summary>
    /// Implements default permission provider for Collection Applications.
    /// </summary>
    public sealed class DefaultPermissionProvider : PermissionProviderBase
    {
        /// <summary>
        /// Initializes a new implementation of <see cref="DefaultPermissionProvider"/> class.
        /// </summary>
        public DefaultPermissionProvider() : base(CreateConfiguration())
        {
        }
        
        /// <summary>
        /// Starts from the anonymous configuration but grants the User and Administrator fixed
        /// roles. Because Administrator is present, the base class passes every global and entity
        /// check before any Core method runs.
        /// </summary>
        private static PermissionProviderConfiguration CreateConfiguration()
        {
            var defaultConfiguration = PermissionProviderConfiguration.Anonymous;
            ICollection<FixedSystemRole> roles = new[] { FixedSystemRole.User, FixedSystemRole.Administrator };
            return new PermissionProviderConfiguration(defaultConfiguration.CurrentUser, roles, defaultConfiguration.GlobalPermissions);
        }

        /// <summary>
        /// Indicates whether/which access rights the user has on the specifed entity.
        /// </summary>
        /// <param name="entityType">
        /// A <see cref="Type"/> instance that represents the entity type to check.
        /// </param>
        /// <param name="permission">
        /// An <see cref="EntityPermission"/> value that specifies the access right to check.
        /// </param>
        /// <param name="allowedProperties">
        /// When implemented, a collection of permitted properties.
        /// </param>
        /// <param name="parameter">
        /// Optional parameter to check against.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the user has at least specifed access right on all properties of the specified type;
        /// <see langword="false"/> if the user has less access to the specifed entity type than the specified permission.
        /// If <paramref name="allowedProperties">allowed properties</paramref> collection contains any item, the user's
        /// allowed access right (as specified in <paramref name="permission"/>) is limited to those properties.
        /// </returns>
        /// <remarks>
        /// If called from the <see cref="DefaultPermissionProvider"/> class, this always returns <see langword="true"/>.
        /// </remarks>
        protected override bool HasEntityPermissionCore<TParameter>(Type entityType, EntityPermission permission, out ICollection<String> allowedProperties, [MaybeNull] TParameter parameter)
        {
            // A null allowedProperties means the permission is not limited to any properties.
            // Every entity check reaching this method succeeds.
            allowedProperties = null;
            return true;
        }
    }
}
