/*
 * Presents the setup entities that are not yet selected as the complement of a selected-entity
 * list, keyed by EntityKey, and converts items between the two sides. Turning a setup item into a
 * selected one adds a new entity to the selected list and sets its one property of the setup type;
 * the reverse reads that property. The accessors are found once per closed generic type by
 * reflection and cached in static delegates. Permissions map onto the selected entity type, with
 * create and delete exchanged. BusinessEntityListComplementBuilder returns the list built by the
 * internal constructor as a plain sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Jaltalia;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.Reflection;
using Jaltalia.Security;
using Jaltalia.Security.Internal;

namespace Jaltalia.ComponentModel
{
    public class BusinessEntityComplementList<TMasterSetupEntity, TSelectedEntity> :
        ComplementList<EntityKey, TMasterSetupEntity, TSelectedEntity>, ISupportsPermissions
        where TMasterSetupEntity : class, IMasterSetupEntity
        where TSelectedEntity : BusinessEntityBase, IBusinessEntity, new()
    {
        /// <summary>
        /// The key selector maps a null entity to EntityKey.Unknown, so a missing entity still
        /// yields a key.
        /// </summary>
        public BusinessEntityComplementList(BindingList<TMasterSetupEntity> allItems, BindingList<TSelectedEntity> selectedItems) :
            base(allItems, selectedItems, entity => entity == null ? EntityKey.Unknown : entity.Key)
        { }

        /// <summary>
        /// Internal variant over plain sequences, used by BusinessEntityListComplementBuilder.
        /// </summary>
        internal BusinessEntityComplementList(IEnumerable<TMasterSetupEntity> allItems, IEnumerable<TSelectedEntity> selectedItems) :
            base(allItems, selectedItems, entity => entity == null ? EntityKey.Unknown : entity.Key)
        { }

        /// <summary>
        /// Matches the key selector's result for null entities.
        /// </summary>
        protected override EntityKey UnknownKey
        {
            get { return EntityKey.Unknown; }
        }

        #region Auto Implementation

        /// <summary>
        /// Result of the one-time reflection check; Unknown means the check has not run yet for
        /// this closed type.
        /// </summary>
        private enum AutoImplementationState
        {
            Unknown = 0,
            Implemented,
            ImpossibleNoProperty,
            ImpossibleTooManyProperties
        }

        /// <summary>
        /// Static, so each combination of the two entity types has its own state and delegates,
        /// shared by all its instances.
        /// </summary>
        private static AutoImplementationState autoImplementationState;
        private static Action<TSelectedEntity, TMasterSetupEntity> setSetupProperty;
        private static Func<TSelectedEntity, TMasterSetupEntity> getSetupProperty;

        /// <summary>
        /// The first call inspects TSelectedEntity and stores the outcome; every call, including
        /// later ones, throws NotSupported when that outcome is one of the impossible states.
        /// </summary>
        private static void CheckAutoImplementationPossible()
        {
            if (autoImplementationState == AutoImplementationState.Unknown)
            {
                // Only public instance properties, inherited ones included, whose type is exactly
                // TMasterSetupEntity count; a property typed as a base or derived type does not
                // match.
                var properties = typeof(TSelectedEntity).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy).
                    Where(property => property.PropertyType == typeof(TMasterSetupEntity)).ToList();

                switch (properties.Count)
                {
                    // No matching property, so neither conversion can be done automatically.
                    case 0:
                        autoImplementationState = AutoImplementationState.ImpossibleNoProperty;
                        break;

                    // Exactly one match, for example a selected entity with one property of the
                    // setup type: its setter and getter become the cached delegates.
                    case 1:
                        // Open-instance delegates: the first parameter is the entity whose
                        // property is set or read.
                        setSetupProperty = properties[0].GetSetMethod().CreateDelegate<Action<TSelectedEntity, TMasterSetupEntity>>();
                        getSetupProperty = properties[0].GetGetMethod().CreateDelegate<Func<TSelectedEntity, TMasterSetupEntity>>();
                        autoImplementationState = AutoImplementationState.Implemented;
                        break;

                    // Two or more matches make the choice ambiguous, so none is used.
                    default:
                        autoImplementationState = AutoImplementationState.ImpossibleTooManyProperties;
                        break;
                }
            }

            // Implemented and the freshly stored states fall through without throwing.
            switch (autoImplementationState)
            {
                case AutoImplementationState.ImpossibleNoProperty:
                    throw NotSupported(InternalErrors.AutoTransformationNotPossibleNoProperty);

                case AutoImplementationState.ImpossibleTooManyProperties:
                    throw NotSupported(InternalErrors.AutoTransformationNotPossibleTooManyProperties);
            }
        }

        private static Exception NotSupported(string errorMessage)
        {
            // The message gets the short names of the selected and the setup type, in that order.
            return ExceptionBuilder.NotSupported(errorMessage, TypeDisplayHelper.GetShortTypeName(typeof(TSelectedEntity)), TypeDisplayHelper.GetShortTypeName(typeof(TMasterSetupEntity)));
        }

        #endregion

        #region ComplementList<TMasterSetupEntity, TSelectedEntity> members

        /// <summary>
        /// Transforms an item of the complement list into a selected item.
        /// </summary>
        /// <param name="item">The item of the complement list.</param>
        /// <returns>The selected, transformed item.</returns>
        protected sealed override TSelectedEntity TransformItemToSelected(TMasterSetupEntity item)
        {
            // AddNew creates the entity and appends it to the selected list before it is
            // initialized.
            TSelectedEntity newSelected = this.SelectedItems.AddNew();
            InitializeSelectedEntity(newSelected, item);
            return newSelected;
        }

        /// <summary>
        /// Virtual hook; an override can set up the selected entity without the reflection check,
        /// while the default requires exactly one property of the setup type.
        /// </summary>
        protected virtual void InitializeSelectedEntity(TSelectedEntity selectedEntity, TMasterSetupEntity setupEntity)
        {
            CheckAutoImplementationPossible();
            setSetupProperty(selectedEntity, setupEntity);
        }

        /// <summary>
        /// Transforms an item of the selected list into a complement item.
        /// </summary>
        /// <param name="item">The selected item of the complement list.</param>
        /// <returns>The transformed item.</returns>
        protected override TMasterSetupEntity TransformSelectedToItem(TSelectedEntity item)
        {
            // Throws NotSupported unless exactly one property of the setup type exists.
            CheckAutoImplementationPossible();
            return getSetupProperty(item);
        }

        #endregion

        #region ISupportsPermissions Members

        bool ISupportsPermissions.IsSupported
        {
            get { return true; }
        }

        Type ISupportsPermissions.EntityType
        {
            get { return typeof(TSelectedEntity); }
        }

        /// <summary>
        /// Create on this list asks for Delete permission on the selected entity type and Delete
        /// asks for Create; Edit and View pass through unchanged.
        /// </summary>
        bool ISupportsPermissions.HasEntityPermission(EntityPermission permission)
        {
            switch (permission)
            {
                case EntityPermission.Create:
                    return PermissionContext.HasEntityPermission(typeof(TSelectedEntity), EntityPermission.Delete);

                case EntityPermission.Delete:
                    return PermissionContext.HasEntityPermission(typeof(TSelectedEntity), EntityPermission.Create);

                case EntityPermission.Copy:
                    return false; // must allow setting of key, which is not possible with complement list

                case EntityPermission.Edit:
                    return PermissionContext.HasEntityPermission(typeof(TSelectedEntity), EntityPermission.Edit);

                case EntityPermission.View:
                    return PermissionContext.HasEntityPermission(typeof(TSelectedEntity), EntityPermission.View);

                // Any value outside the five handled permissions throws.
                default:
                    throw BasicExceptionBuilder.SwitchClauseDefaultError(permission);
            }
        }

        #endregion
    }

    public static class BusinessEntityListComplementBuilder
    {
        /// <summary>
        /// Builds the complement from plain sequences; the result is the list itself, typed as an
        /// enumerable of setup entities.
        /// </summary>
        public static IEnumerable<TSetupEntity> GetComplement<TSetupEntity, TSelectedEntity>(IEnumerable<TSetupEntity> allItems, IEnumerable<TSelectedEntity> selectedItems)
            where TSetupEntity : BusinessEntityBase, IMasterSetupEntity, new()
            where TSelectedEntity : BusinessEntityBase, IBusinessEntity, new()
        {
            return new BusinessEntityComplementList<TSetupEntity, TSelectedEntity>(allItems, selectedItems);
        }
    }
}
