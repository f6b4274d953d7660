/*
 * Writes a line number into each property of an item type whose ExcelImportAttribute marks it as
 * the line number. For each item type, reflection finds these properties once and wraps each in a
 * typed LineNumberProperty, and the results are cached in a static list. The extension method
 * Write hands every item to that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Jaltalia.Office.Excel;

namespace Jaltalia.Extensions.Internal
{
	internal static class LineNumberProperties<TItem>
	{
		/// <summary>
		/// Built once for each closed TItem when the static class is first used, so later writes do
		/// no reflection.
		/// </summary>
		private static IList<ILineNumberProperty<TItem>> Properties {get;} = GetLineNumberProperties().ToList();

		internal static void Write(TItem item, Int32 lineNumber)
		{
			foreach (ILineNumberProperty<TItem> property in Properties)
			{
				property.Write(item, lineNumber);
			}
		}

		private static IEnumerable<ILineNumberProperty<TItem>> GetLineNumberProperties()
		{
			IEnumerable<PropertyInfo> lineNumberProperties = typeof(TItem)
				.GetProperties()
				.Where(item => item.GetCustomAttribute<ExcelImportAttribute>()?.IsLineNumber ?? false);

			foreach (PropertyInfo property in lineNumberProperties)
			{
				// Closing the generic wrapper over the property's own type lets it hold a strongly
				// typed setter delegate.
				Type wrapperType = typeof(LineNumberProperty<,>).MakeGenericType(typeof(TItem), property.PropertyType);

				yield return (ILineNumberProperty<TItem>)Activator.CreateInstance(wrapperType, property);
			}
		}
	}

	internal static class LineNumberProperties
	{
		internal static void Write<TItem>(this TItem item, Int32 lineNumber)
		{
			LineNumberProperties<TItem>.Write(item, lineNumber);
		}
	}
}
