namespace Jaltalia.Windows.Forms.Design
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;

   using Jaltalia.Windows.Forms.Commands;

   /// <summary>
   /// Provides a type converter to convert command provider objects.
   /// </summary>
   public sealed class ProxyCommandConverter : StringConverter
   {
      /// <summary>
      /// Gets a value indicating whether this <see cref="T:System.ComponentModel.TypeConverter"/> supports a standard set of values that can be picked from a list using the specified context.
      /// </summary>
      /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
      /// <returns>
      /// true if <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues(System.ComponentModel.ITypeDescriptorContext)"/> should be called to find a common set of values the object supports; otherwise, false.
      /// </returns>
      public override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
      {
         // Turns on the drop-down list in the property grid.
         return true;
      }

      /// <summary>
      /// Gets a value indicating whether the collection of standard values returned from <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues(System.ComponentModel.ITypeDescriptorContext)"/> is an exclusive list of possible values, using the specified context.
      /// </summary>
      /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
      /// <returns>
      /// true if the <see cref="T:System.ComponentModel.TypeConverter.StandardValuesCollection"/> returned from <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues(System.ComponentModel.ITypeDescriptorContext)"/> is an exhaustive list of possible values; false if other values are possible.
      /// </returns>
      public override Boolean GetStandardValuesExclusive(ITypeDescriptorContext context)
      {
         // Not exclusive, so a command name outside the list can still be typed.
         return false;
      }

      /// <summary>
      /// Gets a collection of standard values for the data type this type converter is designed for when provided with a format context.
      /// </summary>
      /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context that can be used to extract additional information about the environment this converter is being invoked from. This parameter or properties of this parameter can be null.</param>
      /// <returns>
      /// A <see cref="T:System.ComponentModel.TypeConverter.StandardValuesCollection"/> that holds a standard set of valid values, or null if the data type does not support a standard set of values.
      /// </returns>
      public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
      {
         List<String> list = null;

         // Without a property descriptor and a container, the list stays null.
         if (context?.PropertyDescriptor != null)
         {
            if (context.Container != null)
            {
               var proxy = TryGetCommandProviderProxy(context);
               if (proxy != null)
               {
                  // The added null entry lets the user pick no command. OrdinalIgnoreCase places
                  // null before every name.
                  list = new List<String>(proxy.GetCommandNames()) { null };
                  list.Sort(StringComparer.OrdinalIgnoreCase);
               }
            }
         }

         return new StandardValuesCollection(list);
      }

      private static CommandProviderProxy TryGetCommandProviderProxy(ITypeDescriptorContext context)
      {
         // The provider is found by the last space-separated word of the property's display name,
         // e.g. "Command of provider1" looks up the component named "provider1".
         var nameParts = context.PropertyDescriptor.DisplayName.Split(' ');
         var nameEnd = nameParts[nameParts.Length - 1];

         foreach (IComponent component in context.Container.Components)
         {
            // Components without a site never match.
            if (component?.Site?.Name == nameEnd)
            {
               // The search stops at the first name match, even when that component is not a
               // CommandProviderProxy; null is then returned.
               return component as CommandProviderProxy;
            }
         }

         return null;
      }
   }
}
