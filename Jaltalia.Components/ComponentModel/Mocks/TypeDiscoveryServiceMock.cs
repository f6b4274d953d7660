/*
 * Type discovery service that returns int, string and byte for any base type, ignoring
 * excludeGlobalTypes; only a null base type is rejected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Jaltalia.ComponentModel.Mocks
{
    internal sealed class TypeDiscoveryServiceMock : ITypeDiscoveryService
    {
        public System.Collections.ICollection GetTypes(Type baseType, bool excludeGlobalTypes)
        {
            if (baseType == null)
            {
                throw new ArgumentNullException(nameof(baseType));
            }

            return new List<Type>
            {
                typeof(int),
                typeof(string),
                typeof(byte)
            };
        }
    }
}
