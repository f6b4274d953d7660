namespace Jaltalia.Gui
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jaltalia;
    using Jaltalia.Gui.Internal;
    using Jaltalia.Internal;
    using Jaltalia.Security;

    /// <summary>
    /// Provides extension methods for the <see cref="IGuiEditable"/> interface.
    /// </summary>
    public static class GuiEditableExtensions
    {
        /// <summary>
        /// Gets whether the entity is readonly for GUI displays.
        /// </summary>
        /// <remarks>
        /// This method not only checks the current value of the <see cref="IGuiEditable.IsReadOnly"/> property, but also the
        /// results of the registered <see cref="IReadOnlyController{TEntity}"/> (including instance controllers) as well as
        /// the result of the <see cref="PermissionContext.HasEntityPermission{TEntity}(TEntity, EntityPermission, out ICollection{string})">PermissionContext.HasEntityPermission</see> method.
        /// </remarks>
        /// <param name="entity">The entity to check.</param>
        /// <returns><c>True</c> if the entity is readonly.</returns>
        public static bool IsReadOnlyInGui(this IGuiEditable entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // The allowed-property list is discarded; only the yes/no answer matters here.
            return entity.IsReadOnlyInGuiCore(out _);
        }

        private static bool IsReadOnlyInGuiCore(this IGuiEditable entity, out ICollection<string> permissionAllowedProperties)
        {
            // nicht mit ?? verwenden, der Generics-Type wird nicht richtig abgeleitet
            permissionAllowedProperties = null;

            // The record's own flag is checked first and the rule classes next, so the permission
            // lookup runs only when both say writable; on that path alone the out value can be
            // non-null.
            return entity.IsReadOnly || ReadOnlyControllerManager.IsReadOnly(entity) ||
                !PermissionContext.HasEntityPermission(entity, EntityPermission.Edit, out permissionAllowedProperties);
        }

        /// <summary>
        /// Gets readonly properties for GUI displays.
        /// </summary>
        /// <remarks>
        /// This method not only returns the results of the current instance of the <see cref="IGuiEditable.GetReadOnlyProperties"/> method,
        /// but also the settings of the registered <see cref="IReadOnlyController{TEntity}"/> (including instance controllers) as well as
        /// the result of the <see cref="PermissionContext.HasEntityPermission{TEntity}(TEntity, EntityPermission, out ICollection{string})">PermissionContext.HasEntityPermission</see> method.
        /// </remarks>
        /// <param name="entity">The entity to check.</param>
        /// <returns>An enumerable list of all properties (including non-properties).</returns>
        public static IEnumerable<IMemberInfo> GetReadOnlyProperties(this IGuiEditable entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // A record that is read-only as a whole reports every member, including
            // non-properties, so per-property rules are skipped.
            if (entity.IsReadOnlyInGuiCore(out var permissionAllowedProperties))
                return entity.GetAllMembers();

            // Null from the permission check means no per-property limit. Otherwise every member
            // not named in the allowed list is added, e.g. members A, B, C with allowed {A} adds B
            // and C.
            var result = entity.GetReadOnlyPropertiesCore();
            if (permissionAllowedProperties != null)
                result.Add(entity.GetAllMembers().Where(property => !permissionAllowedProperties.Contains(property.MemberName)));

            return result;
        }

        /// <summary>
        /// Gets whether the specified property of the entity is readonly for GUI displays.
        /// </summary>
        /// <remarks>
        /// This method not only checks the current value of the <see cref="IGuiEditable.IsReadOnly"/> property, but also the
        /// results of the registered <see cref="IReadOnlyController{TEntity}"/> (including instance controllers) as well as
        /// the result of the <see cref="PermissionContext.HasEntityPermission{TEntity}(TEntity, EntityPermission, out ICollection{string})">PermissionContext.HasEntityPermission</see> method.
        /// </remarks>
        /// <param name="entity">The entity to check.</param>
        /// <param name="property">The property metadata to check.</param>
        /// <returns><c>True</c> if the entity is readonly.</returns>
        public static bool IsPropertyReadOnly(this IGuiEditable entity, IMemberInfo property)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            // Builds the full read-only set on each call, so checking many properties this way
            // repeats all controller and permission work per property.
            return entity.GetReadOnlyProperties().Contains(property);
        }

        /// <summary>
        /// Gets whether the specified property of the entity is writable for GUI displays.
        /// </summary>
        /// <remarks>
        /// This method not only checks the current value of the <see cref="IGuiEditable.IsReadOnly"/> property, but also the
        /// results of the registered <see cref="IReadOnlyController{TEntity}"/> (including instance controllers) as well as
        /// the result of the <see cref="PermissionContext.HasEntityPermission{TEntity}(TEntity, EntityPermission, out ICollection{string})">PermissionContext.HasEntityPermission</see> method.
        /// </remarks>
        /// <param name="entity">The entity to check.</param>
        /// <param name="property">The property metadata to check.</param>
        /// <returns><c>True</c> if the property is writable.</returns>
        public static bool IsPropertyWritable(this IGuiEditable entity, IMemberInfo property)
        {
            return !entity.IsPropertyReadOnly(property);
        }

        /// <summary>
        /// The record's own read-only members are added first, then those of every type and
        /// instance controller; the set drops duplicates.
        /// </summary>
        internal static HashSet<IMemberInfo> GetReadOnlyPropertiesCore(this IGuiEditable entity)
        {
            var hash = new HashSet<IMemberInfo>();
            entity.AddReadOnlyProperties(hash);
            ReadOnlyControllerManager.AddReadOnlyProperties(entity, hash);
            return hash;
        }
    }
}
