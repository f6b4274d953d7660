using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.ComponentModel
{
    public sealed class BusinessEntityTypeConverter : TypeConverterBase
    {
        /// <summary>
        /// Only concrete business entity types are kept, plus interfaces that carry
        /// EntityInterfaceAttribute directly. Other abstract classes and interfaces are dropped.
        /// </summary>
        protected override IEnumerable<Type> GetStandardValuesCore(IEnumerable<Type> allTypes)
        {
            // order by string because this is, what the user sees in dropdown list
            return allTypes.Where(type => typeof(IBusinessEntity).IsAssignableFrom(type) &&
                (!type.IsAbstract || (type.IsInterface && type.IsDefined(typeof(EntityInterfaceAttribute), false)))).OrderBy(type => type.ToString());
        }
    }
}
