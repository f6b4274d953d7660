/*
 * Marker attribute for data holders that builds a SetupPersistenceInfo for the data type and
 * rejects use on entity classes.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class SetupAttribute : PersistenceFrameworkCoreAttribute
    {
        internal sealed override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            if (entityType != null)
            {
                throw AttributeValidOnlyForDataHolder(entityType);
            }

            // The single argument passed to the constructor is null.
            CreateInstance(typeof(SetupPersistenceInfo<>).MakeGenericType(dataType), null);
        }
    }
}
