using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms
{
    using Jaltalia.Internal;
    using Jaltalia.Windows.Forms.Commands;
    using Jaltalia.Windows.Forms.DataBinding;

    /// <summary>
    /// Represents the core functionality of all view models in Window Forms.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// Gets the container control.
        /// </summary>
        ContainerControl ContainerControl { get; }

        /// <summary>
        /// Gets the <see cref="BindingSource"/> by name.
        /// </summary>
        /// <param name="bindingSourceName">Name of the binding source.</param>
        /// <returns>The <see cref="BindingSource"/> by name.</returns>
        BindingSource GetBindingSourceByName(string bindingSourceName);

        /// <summary>
        /// Gets the command provider by name.
        /// </summary>
        /// <param name="commandProviderName">Name of the command provider.</param>
        /// <returns>The command provider by name.</returns>
        CommandProvider GetCommandProviderByName(string commandProviderName);

        /// <summary>
        /// Gets the field infos objects of the containing object.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <returns>The field infos objects of the containing object.</returns>
        IEnumerable<FieldInfo> GetFieldInfos(Type fieldType);

        /// <summary>
        /// Gets the real view model.
        /// </summary>
        ViewModelBase RealViewModel { get; }

        /// <summary>
        /// Gets the root binding source.
        /// </summary>
        ViewModelBindingSource RootBindingSource { get; }

        /// <summary>
        /// Occurs when the real view model has changed.
        /// </summary>
        event EventHandler RealViewModelChanged;
    }
}
