namespace Jaltalia.Windows.Forms.Design
{
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Reflection;

   using Jaltalia.Windows.Forms.Commands;

   /// <summary>
   /// Provides a type converter for designing <see cref="CommandProvider"/> name properties of a <see cref="ViewModel"/>.
   /// </summary>
   internal sealed class ViewModelCommandProviderNameTypeConverter : ViewModelComponentNameTypeConverterBase
   {
      internal sealed override IViewModel GetViewModel(ITypeDescriptorContext context)
      {
         // Any instance other than a CommandProviderProxy yields no view model, and therefore no
         // standard values.
         var proxy = context.Instance as CommandProviderProxy;
         return proxy?.ViewModel;
      }

      internal sealed override IEnumerable<FieldInfo> GetFields(IViewModel viewModel)
      {
         // Unlike binding sources, fields are listed even while they are still null.
         return viewModel.GetFieldInfos(typeof(CommandProvider));
      }
   }
}
