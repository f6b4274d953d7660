namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using Jaltalia.PersistenceFramework;

    /// <summary>Contains internal helper methods for the mapper.</summary>
    internal abstract class PropertyCopyHelper<TSource, TTarget>
    {
        internal PropertyCopyHelper()
        {
            // Prevent instantiation
        }

        /// <summary>Ensures that we have all the metadata we need (if it's an entity) by inspecting the helper or the entity instantiation code.</summary>
        private static IEnumerable<PropertyInfo> GetTargetProperties()
        {
            // Find all writable instance members of the target type
            var members = typeof(TTarget).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy).Where(targetMember => targetMember.CanWrite);

            // Right now, we handle entity (data) and non-entity (POCO) targets
            if (!IsEntityType(typeof(TTarget))) return members;

            // No helper means the target type is treated like a POCO, so every writable property
            // is a candidate.
            var helper = TryGetHelper();
            if (helper == null) return members;

            // Only field (except PK) and reference metadata
            var metadataMembers = helper.DatabaseFields.Where(field => !field.IsPrimaryKeyField && !field.IsReadOnly).Concat(helper.EntityProperties.OfType<IDbFieldInfo>()).Concat<IMemberInfo>(GetReferenceMembers(helper)).ToList();
            // Keeps only properties that have writable field or reference metadata. Primary keys
            // are never overwritten, and names are matched case-sensitively.
            return members.Join(metadataMembers, prop => prop.Name, field => field.MemberName, (prop, field) => prop, StringComparer.Ordinal);
        }

        /// <summary>Returns true if the given type is an entity (a <see cref="IBusinessEntity"/> and a <see cref="BusinessEntityBase"/>).</summary>
        private static bool IsEntityType(Type type)
        {
            return typeof(IBusinessEntity).IsAssignableFrom(type) && typeof(BusinessEntityBase).IsAssignableFrom(type);
        }

        /// <summary>When source is a data holder, we cannot retrieve references (because of database joins). But when the source is an entity, we can also copy the references. Copying references is done with the MapReferenceToLink method.</summary>
        private static IEnumerable<IMemberInfo> GetReferenceMembers(IDataContextHelper helper)
        {
            // References are copied only from data holders. An entity source gets none here
            // because its references are mapped by MapReferenceToLink.
            return IsEntityType(typeof(TSource)) ? Enumerable.Empty<IReferenceInfo>() : helper.References.Where(reference => !reference.IsReadOnly);
        }

        private static IDataContextHelper TryGetHelper()
        {
            try {
                // If target is an entity, retrieve its helper
                return DataContextHelper.GetHelper(typeof(TTarget));
            }
            catch (InvalidCastException) {
            }
            catch (TargetInvocationException) {
            }
            // Only these two failures count as "not an entity helper"; any other exception
            // propagates.
            return null;
        }

        internal static void NothingToCopy(TSource source, TTarget target, bool suppressDefaults, ICollection<PropertyInfo> exclusions)
        {
            // Accommodate an empty mapping
        }

        /// <summary>
        /// Builds a compiled delegate per type pair. createAssignment may return null to skip a
        /// property pair, and pairs with no assignments get the NothingToCopy no-op.
        /// </summary>
        internal static Action<TSource, TTarget, bool, ICollection<PropertyInfo>> CreateCopyAction(Func<ParameterExpression, ParameterExpression, ParameterExpression, ParameterExpression, PropertyInfo, PropertyInfo, Expression> createAssignment)
        {
            // Declare parameter variables for each of the 3 data objects and the optional PropertyInfo collection for exclusions
            ParameterExpression source = Expression.Parameter(typeof(TSource), nameof(source));
            ParameterExpression target = Expression.Parameter(typeof(TTarget), nameof(target));
            ParameterExpression suppressDefaults = Expression.Parameter(typeof(bool), nameof(suppressDefaults));
            ParameterExpression exclusions = Expression.Parameter(typeof(ICollection<PropertyInfo>), nameof(exclusions));

            // Create a dictionary of `this` fields and `from` fields having the same name
            IList<Expression> assignments = (
                                                     from sourceMember in typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy).Where(sourceMember => sourceMember.CanRead)
                                                     join targetMember in GetTargetProperties() on sourceMember.Name equals targetMember.Name
                                                     select createAssignment(target, source, suppressDefaults, exclusions, targetMember, sourceMember)
                                                 ).Where(assignment => assignment != null).ToList();

            // If no assignments where appended to the expression, return a no-copy expression
            if (assignments.Count == 0) return NothingToCopy;

            // Compile an expression for writing `from` data (either metadata or data) to `this` data
            return Expression.Lambda<Action<TSource, TTarget, bool, ICollection<PropertyInfo>>>(Expression.Block(assignments), source, target, suppressDefaults, exclusions).Compile();
        }

        internal static Expression CreateAssignmentCore(ParameterExpression target, ParameterExpression source, PropertyInfo targetMember, PropertyInfo sourceMember)
        {
            if (targetMember.PropertyType == sourceMember.PropertyType) return Expression.Assign(Expression.Property(target, targetMember), Expression.Property(source, sourceMember));
            if (targetMember.PropertyType.IsAssignableFrom(sourceMember.PropertyType)) return AssignWithConvert(target, source, targetMember, sourceMember);
            // A nullable source is assigned to a non-nullable target only when it has a value. A
            // null source leaves the target unchanged instead of throwing on Convert.
            if (IsNullableValueType(sourceMember.PropertyType) && targetMember.PropertyType.IsAssignableFrom(Nullable.GetUnderlyingType(sourceMember.PropertyType))) return Expression.IfThen(Expression.NotEqual(Expression.Property(source, sourceMember), Expression.Constant(null)), AssignWithConvert(target, source, targetMember, sourceMember));
            // Incompatible types return null, so the property is skipped silently.
            return null;
        }

        private static BinaryExpression AssignWithConvert(ParameterExpression target, ParameterExpression source, PropertyInfo targetMember, PropertyInfo sourceMember)
        {
            return Expression.Assign(Expression.Property(target, targetMember), Expression.Convert(Expression.Property(source, sourceMember), targetMember.PropertyType));
        }

        private static bool IsNullableValueType(Type type)
        {
            return Nullable.GetUnderlyingType(type) != null;
        }

        internal static void CopyProperties(TSource source, TTarget target, CopyPropertiesOptions options, ICollection<string> exclusions = null)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (target == null) throw new ArgumentNullException(nameof(target));

            // Uses the runtime types rather than TSource and TTarget, so properties of derived
            // types are copied too.
            var sourceType = source.GetType();

            // To keep all the benefits of systematically converting expressions to dynamic methods, we use a dynamically built helper class.
            var helperType = typeof(CopyHelperImplementation<,>).MakeGenericType(sourceType, target.GetType());
            ICopyHelper helper = (ICopyHelper)Activator.CreateInstance(helperType, true);

            // Exclusions are converted to PropertyInfo instances.
            ICollection<PropertyInfo> exclusionsInfo;
            if (exclusions == null) exclusionsInfo = HelperConstants.NoExclusions;
            else {
                // Names are resolved on the source type. Unknown names yield null and are dropped,
                // so a misspelled exclusion is ignored rather than rejected.
                var exclusionList = new HashSet<PropertyInfo>(exclusions.Select(name => sourceType.GetProperty(name)).OfType<PropertyInfo>());
                exclusionsInfo = exclusionList;
            }

            try {
                // This will create instances of the dynamic methods defined by the helper implementation.
                helper.Copy(source, target, options, exclusionsInfo);
            }
            catch (TypeInitializationException ex) {
                // Failures while building the copy delegate inside the static initializer surface
                // here. They are unwrapped to the real cause.
                throw ex.WrapWithInnerException();
            }
        }
    }
}
