/*
 * Offers, as design-time choices, the names of the view model's BindingSource fields that
 * currently hold a value.
 */
namespace Jaltalia.Windows.Forms.Design
{
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Linq;
   using System.Reflection;
   using System.Windows.Forms;

   /// <summary>
   /// Provides a type converter for designing <see cref="BindingSource"/> name properties of a <see cref="ViewModel"/>.
   /// </summary>
   internal sealed class ViewModelBindingSourceNameTypeConverter : ViewModelComponentNameTypeConverterBase
   {
      /// <summary>
      /// Returns null when the edited instance is not a BindingSourceProxy or has no view model,
      /// and the base then offers no values.
      /// </summary>
      internal sealed override IViewModel GetViewModel(ITypeDescriptorContext context)
      {
         var proxy = context.Instance as BindingSourceProxy;
         return proxy?.ViewModel;
      }

      internal sealed override IEnumerable<FieldInfo> GetFields(IViewModel viewModel)
      {
         // The filter runs lazily, so GetValue is called inside the base class's try block.
         return viewModel.GetFieldInfos(typeof(BindingSource)).Where(info => info.GetValue(viewModel.RealViewModel) != null);
      }
   }
}
