/*
 * Inheritable class attribute that builds an UnlimitedLocksInfo for the data type; the entity type
 * is ignored.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class UnlimitedLocksAttribute : PersistenceFrameworkCoreAttribute
    {
        internal override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            CreateInstance(typeof(UnlimitedLocksInfo<>).MakeGenericType(dataType));
        }
    }
}
