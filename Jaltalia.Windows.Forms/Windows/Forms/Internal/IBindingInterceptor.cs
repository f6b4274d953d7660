/*
 * Disposable wrapper around one Binding that writes values on key events and reevaluates bindings.
 */
using System;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Internal
{
    internal interface IBindingInterceptor : IDisposable
    {
        Binding Binding { get; }

        void WriteValue(KeyEventArgs e);

        void RevaluateBindings(Type itemType);
    }
}
