/*
 * Sets one property of an item to a line number by converting the Int32 to the property's type.
 */
using System;
using System.Globalization;
using System.Reflection;

using Jaltalia.Reflection;

namespace Jaltalia.Extensions.Internal
{
	internal sealed class LineNumberProperty<TItem, TProperty> : ILineNumberProperty<TItem>
	{
		private readonly Action<TItem, TProperty> setValue;

		public LineNumberProperty(PropertyInfo property)
		{
			// Passing true also finds non-public setters.
			this.setValue = ReflectionExtensions.CreateDelegate<Action<TItem, TProperty>>(property.GetSetMethod(true));
		}

		public void Write(TItem item, Int32 lineNumber)
		{
			this.setValue(item, (TProperty)Convert.ChangeType(lineNumber, typeof(TProperty), CultureInfo.InvariantCulture));
		}
	}
}
