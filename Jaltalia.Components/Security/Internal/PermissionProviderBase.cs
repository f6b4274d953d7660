/*
 * Decides whether the current user holds a global or entity permission, based on the configuration
 * supplied at construction. System administrators pass every check, and read-only super users pass
 * entity checks for View or Minimum. Anything else goes to the overridable Core methods, whose
 * defaults test membership in the configured global permissions and deny all entity access.
 * Derived providers such as the default one override the entity Core method to grant access.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Security.Internal
{
    public abstract class PermissionProviderBase
    {
        protected PermissionProviderBase(PermissionProviderConfiguration configuration)
        {
            // A null configuration throws here, so the properties below read it without a null
            // check.
            this.Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        protected internal UserInformation CurrentUser => this.Configuration.CurrentUser;
        private ICollection<Enum> GlobalPermissions => this.Configuration.GlobalPermissions;
        protected ICollection<FixedSystemRole> FixedSystemRoles => this.Configuration.FixedSystemRoles;
        
        /// <summary>
        /// Role flags are looked up once and cached, so a role collection replaced on the
        /// configuration after the first check is not seen.
        /// </summary>
        private bool? isSystemAdmin;
        private bool IsSystemAdmin
        {
            get
            {
                if (!this.isSystemAdmin.HasValue) { this.isSystemAdmin = this.FixedSystemRoles.Contains(FixedSystemRole.Administrator); }
                return this.isSystemAdmin.Value;
            }
        }

        private bool? isReadOnlySuperUser;
        private bool IsReadOnlySuperUser
        {
            get
            {
                if (!this.isReadOnlySuperUser.HasValue) { this.isReadOnlySuperUser = this.FixedSystemRoles.Contains(FixedSystemRole.ReadOnlySuperUser); }
                return this.isReadOnlySuperUser.Value;
            }
        }

        internal PermissionProviderConfiguration Configuration { get; }
        /// <summary>
        /// View and Minimum are the only permissions a read-only super user gets without the Core
        /// check; an administrator gets every one.
        /// </summary>
        protected bool IsAdminOrReadingSuperUser(EntityPermission permission) => this.IsSystemAdmin || ((permission == EntityPermission.View || permission == EntityPermission.Minimum) && this.IsReadOnlySuperUser);

        /// <summary>
        /// Indicates whehter/which global access right the user has on the whole application.
        /// </summary>
        /// <param name="permission">
        /// An <see cref="Enum"/> value that represents global access rights.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the user is permitted to take action that requires at least <paramref name="permission"/>
        /// access level; otherwise <see langword="false"/>.
        /// </returns>
        protected internal virtual Boolean HasGlobalPermission<TParameter>(Enum permission, [MaybeNull] TParameter parameter)
            => this.IsSystemAdmin || this.HasGlobalPermissionCore(permission, parameter);

        protected internal virtual Boolean HasEntityPermission<TParameter>(Type entityType, EntityPermission permission, out ICollection<String> allowedProperties, [MaybeNull] TParameter parameter = default)
        {
            // The out value must be set before the shortcut may skip the Core call, so an
            // administrator or reading super user gets null, i.e. no property list.
            allowedProperties = null;
            return this.IsAdminOrReadingSuperUser(permission) || this.HasEntityPermissionCore(entityType, permission, out allowedProperties, parameter);
        }
        
        protected internal virtual Boolean HasEntityPermission<TEntity, TParameter>(TEntity entity, EntityPermission permission, out ICollection<String> allowedProperties, [MaybeNull] TParameter parameter = default)
        {
            allowedProperties = null;
            return this.IsAdminOrReadingSuperUser(permission) || this.HasEntityPermissionCore(entity, permission, out allowedProperties, parameter);
        }

        protected virtual Boolean HasGlobalPermissionCore<TParameter>(Enum permission, [MaybeNull] TParameter parameter) => this.GlobalPermissions.Contains(permission);
        /// <summary>
        /// Uses the runtime type of a non-null entity, so a derived object passed as its base type
        /// is checked as the derived type; null falls back to TEntity.
        /// </summary>
        protected virtual Boolean HasEntityPermissionCore<TEntity, TParameter>(TEntity entity, EntityPermission permission, out ICollection<String> allowedProperties, [MaybeNull] TParameter parameter)
            => this.HasEntityPermissionCore((entity == null ? typeof(TEntity) : entity.GetType()), permission, out allowedProperties, parameter);
        protected virtual Boolean HasEntityPermissionCore<TParameter>(Type entityType, EntityPermission permission, out ICollection<String> allowedProperties, [MaybeNull] TParameter parameter)
        {
            allowedProperties = null;
            // Denies by default; derived providers override this to grant entity access.
            return false;
        }
    }
}
