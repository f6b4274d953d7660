namespace Jaltalia.Windows.Forms.Design
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using System.Reflection;

   /// <summary>
   /// Base class for all component name type converters of a ViewModel.
   /// </summary>
   internal abstract class ViewModelComponentNameTypeConverterBase : TypeConverter
   {
      /// <summary>
      /// Returns null when the context does not belong to the expected proxy; GetStandardValues
      /// then returns an empty set.
      /// </summary>
      internal abstract IViewModel GetViewModel(ITypeDescriptorContext context);

      internal abstract IEnumerable<FieldInfo> GetFields(IViewModel viewModel);

      /// <summary>
      /// Gets a value indicating whether this <see cref="T:System.ComponentModel.TypeConverter"/> supports a standard set of values that can be picked from a list using the specified context.
      /// </summary>
      /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context.</param>
      /// <returns><c>true</c> if <see cref="M:System.ComponentModel.TypeConverter.GetStandardValues(System.ComponentModel.ITypeDescriptorContext)"/> should be called to find a common set of values the object supports; otherwise, <c>false</c>.</returns>
      public sealed override Boolean GetStandardValuesSupported(ITypeDescriptorContext context)
      {
         return true;
      }

      /// <summary>
      /// Gets a collection of standard values for the data type this validates.
      /// </summary>
      /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> that provides a format context that can be used to extract additional information about the environment this converter is being invoked from.</param>
      /// <returns>
      /// A <see cref="T:System.ComponentModel.TypeConverter.StandardValuesCollection"/> that holds a standard set of valid values, or null if the data type does not support a standard set of values.
      /// </returns>
      public sealed override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
      {
         // A null context gives a collection over null, matching the no-view-model case.
         if (context == null)
         {
            return new StandardValuesCollection(null);
         }

         var viewModel = GetViewModel(context);
         if (viewModel == null)
         {
            return new StandardValuesCollection(null);
         }

         // Any exception from the reflection calls falls back to no values, so the property grid
         // does not fail. Duplicate names are removed, and sorting uses the default culture-aware
         // string order.
         try
         {
            return new StandardValuesCollection(
               GetFields(viewModel)
                  .Select(info => info.Name)
                  .Distinct()
                  .OrderBy(name => name)
                  .ToList());
         }
         catch (Exception)
         {
            return new StandardValuesCollection(null);
         }
      }
   }
}
