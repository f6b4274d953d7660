/*
 * Interface attribute linking an entity interface to its abstract entity type, which is required
 * through Check.Argument. BusinessEntityTypeConverter offers an interface only when it carries
 * this attribute.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class EntityInterfaceAttribute : System.Attribute
    {
        public EntityInterfaceAttribute(Type abstractEntityType)
        {
            this.AbstractEntityType = Check.Argument(abstractEntityType, nameof(abstractEntityType));
        }

        public Type AbstractEntityType
        {
            get;
        }
    }
}
