/*
 * Wraps each bindable control of a ControlManipulator in an interceptor made by the supplied
 * factory, skipping controls for which it returns null, and keeps the interceptors matched to the
 * binding source's current item type. Key-driven writes go through the matching interceptor, and
 * after Dispose the helper does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Jaltalia.Gui;
using Jaltalia.Windows.Forms.Interfaces;

namespace Jaltalia.Windows.Forms.Internal;
internal sealed class FieldBindingHelper : IDisposable
{
    private List<IBindingInterceptor> bindings;
    private readonly IBindingSource bindingSource;

    internal FieldBindingHelper(ControlManipulator manipulator, Func<IBindingInfo, IBindingInterceptor?> createInterceptor)
    {
        bindingSource = manipulator.BindingSource;
        bindings = manipulator.AllControlInfos.OfType<IBindingInfo>().Select(createInterceptor).WhereNotNull().ToList();
        RevaluateBindings();
    }

    internal void WriteBindings(ControlBindingsCollection bindingsCollection, KeyEventArgs e)
    {
        foreach (var binding in bindingsCollection.OfType<Binding>())
        {
            // Linear lookup by Binding identity; bindings without an interceptor are written the
            // normal way.
            var interceptor = bindings.FirstOrDefault(bi => bi.Binding == binding);
            if (interceptor is not null)
                interceptor.WriteValue(e);
            else
                binding.WriteValue();
        }
    }

    internal void RevaluateBindings()
    {
        if (bindings is null) return;

        Type itemType = bindingSource.ListItemType;

        // A view model bound directly rather than as a list has no ListItemType, so its own
        // runtime type is used.
        if (itemType is null && bindingSource.DataSource is IViewModel)
            itemType = bindingSource.DataSource.GetType();

        foreach (var binding in bindings)
        {
            binding.RevaluateBindings(itemType);
        }
    }

    #region IDisposable Members

    public void Dispose()
    {
        bindings?.ForEach(b => b.Dispose());
        bindings = null;
    }
    #endregion
}
