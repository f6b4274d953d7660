using System;
using System.Windows.Forms;

namespace Jaltalia.Windows.Forms.Internal
{
	/// <summary>
	/// The <see cref="IBindingInterceptor"/> for bindings to plain properties (no entity fields, no reference search):
	/// the value is written when the user confirms it.
	/// </summary>
	internal sealed class PropertyBindingInterceptor(Binding binding) : IBindingInterceptor
	{
		public Binding Binding { get; } = binding ?? throw new ArgumentNullException(nameof(binding));

		public void WriteValue(KeyEventArgs e) => Binding.WriteValue();

		public void RevaluateBindings(Type itemType)
		{
		}

		public void Dispose()
		{
		}
	}
}
