/*
 * ITypeDescriptorContext with a settable container and instance and a mutable service map. The map
 * is preloaded with a type discovery service so that TypeConverterBase.GetStandardValues can list
 * types from a context. Change notifications and PropertyDescriptor throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.ComponentModel.Mocks
{
    public sealed class TypeDescriptorContextMock : ITypeDescriptorContext
    {
        public TypeDescriptorContextMock()
        {
            // Callers may add entries to Services, and GetService reads it directly.
            this.Services = new Dictionary<Type, object?>
            {
                {
                    typeof(ITypeDiscoveryService), new TypeDiscoveryServiceMock()
                }
            };
        }
        #region Public Properties

        public IContainer? Container { get; [param: AllowNull] set; }

        public object? Instance { get; [param: AllowNull] set; }

        public void OnComponentChanged()
        {
            throw new NotSupportedException();
        }

        public bool OnComponentChanging()
        {
            throw new NotSupportedException();
        }

        public PropertyDescriptor? PropertyDescriptor => throw new NotSupportedException();

        public IDictionary<Type, object?> Services { get; }
        #endregion

        #region Public Methods

        public object? GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            object? result;

            // Unregistered service types give null rather than throwing.
            return this.Services.TryGetValue(serviceType, out result) == false
                ? null
                : result;
        }
        #endregion
    }
}
