/*
 * Inheritable class attribute that builds a NoLocksInfo for the data type; the entity type is
 * ignored, so it is accepted on data holders and entities alike.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class NoLocksAttribute : PersistenceFrameworkCoreAttribute
    {
        internal override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            CreateInstance(typeof(NoLocksInfo<>).MakeGenericType(dataType));
        }
    }
}
