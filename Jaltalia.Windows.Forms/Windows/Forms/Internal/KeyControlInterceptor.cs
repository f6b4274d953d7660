using System;
using System.Drawing;
using System.Windows.Forms;
using Jaltalia.Gui;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Windows.Forms.Internal
{
	/// <summary>
	/// Handles the control bound to the entity's "Key": shows it bold when the binding source asks for it and parses the
	/// input into an <see cref="EntityKey"/> of the bound entity type (blank input becomes null).
	/// </summary>
	internal sealed class KeyControlInterceptor : IDisposable
	{
		private readonly Binding binding;
		private readonly IBindingSource bindingSource;
		private readonly Font originalFont;

		internal KeyControlInterceptor(Binding binding, IBindingSource bindingSource)
		{
			this.binding = binding ?? throw new ArgumentNullException(nameof(binding));
			this.bindingSource = bindingSource ?? throw new ArgumentNullException(nameof(bindingSource));

			binding.Parse += Binding_Parse;
			if (bindingSource.IsKeyBold && binding.Control != null)
			{
				originalFont = binding.Control.Font;
				binding.Control.Font = new Font(originalFont, originalFont.Style | FontStyle.Bold);
			}
		}

		private void Binding_Parse(object sender, ConvertEventArgs e)
		{
			if (e.Value is EntityKey || e.DesiredType == null || !typeof(EntityKey).IsAssignableFrom(e.DesiredType))
				return;

			string text = e.Value?.ToString();
			Type entityType = bindingSource.ListItemType;
			e.Value = string.IsNullOrWhiteSpace(text) || entityType == null ? null : EntityKey.Parse(entityType, text.Trim());
		}

		public void Dispose()
		{
			binding.Parse -= Binding_Parse;
			if (originalFont != null && binding.Control != null && !binding.Control.IsDisposed)
				binding.Control.Font = originalFont;
		}
	}
}
