/*
 * Caches, per concrete command type, the property descriptors that carry
 * UpdatablePropertyAttribute, building each set once through TypeDescriptor and reusing it on
 * later lookups.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;

namespace Jaltalia.Windows.Forms.Commands
{
  internal static class CommandPropertyCache
  {
    private static readonly ConcurrentDictionary<System.RuntimeTypeHandle, PropertyDescriptorCollection> updatableCommandProperties = new ConcurrentDictionary<System.RuntimeTypeHandle, PropertyDescriptorCollection>(1, 47);

    internal static PropertyDescriptorCollection GetUpdatableProperties<TCommand>(TCommand command) where TCommand : CommandBase
    {
      // Keyed on the runtime type rather than TCommand, so a subclass such as NextTabCommand gets
      // its own set, including properties it overrides.
      return updatableCommandProperties.GetOrAdd(command.GetType().TypeHandle, CreateUpdatableProperties);
    }

    private static PropertyDescriptorCollection CreateUpdatableProperties(System.RuntimeTypeHandle command)
    {
      var updatableProperties = new PropertyDescriptorCollection(null);
      foreach (var property in TypeDescriptor.GetProperties(System.Type.GetTypeFromHandle(command)).OfType<PropertyDescriptor>())
      {
        if (property.Attributes[typeof(UpdatablePropertyAttribute)] != null)
        {
          // Only marked properties are kept, so an unmarked type caches an empty collection.
          updatableProperties.Add(property);
        }
      }

      return updatableProperties;
    }
  }
}
