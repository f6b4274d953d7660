/*
 * Abstract base for framework attributes. Subclasses implement CreatePersistenceFrameworkInfo for
 * a data type and entity type pair. The base supplies an error for attributes placed on an
 * unsupported entity, and instance creation that also reaches non-public constructors.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    using System;
    using System.Reflection;

    public abstract class PersistenceFrameworkCoreAttribute : Attribute
    {
        internal abstract void CreatePersistenceFrameworkInfo(Type dataType, Type entityType);

        protected PersistenceFrameworkCoreAttribute()
        {}

        internal Exception AttributeValidOnlyForDataHolder(Type entityType)
        {
            return ExceptionBuilder.InvalidOperation(InternalErrors.AttributeNotAllowed, this.GetType().Name, entityType.Name);
        }

        internal static object CreateInstance(Type type, params object[] args)
        {
            // Binding flags include NonPublic, so internal or private constructors matching the
            // arguments can be used.
            return Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, args, null, null);
        }
    }
}
