using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Jaltalia.Mapping;

namespace Jaltalia.Data;

/// <summary>
/// Builds <see cref="DataTable"/>s from objects.
/// </summary>
public static class DataTableExtensions
{
	/// <summary>
	/// One column per mapping (named after the property, captioned with its display name, typed as the property) and one
	/// row per item; null values become <see cref="DBNull"/>.
	/// </summary>
	public static DataTable ExportToDataTable<T>(IEnumerable<T> items, IList<PropertyMapping> propertyMappings)
	{
		if (items == null) throw new ArgumentNullException(nameof(items));
		if (propertyMappings == null) throw new ArgumentNullException(nameof(propertyMappings));

		var table = new DataTable(typeof(T).Name);
		var properties = propertyMappings.Select(mapping => typeof(T).GetProperty(mapping.PropertyName, BindingFlags.Public | BindingFlags.Instance)
			?? throw new ArgumentException(mapping.PropertyName, nameof(propertyMappings))).ToList();
		for (int i = 0; i < properties.Count; i++)
		{
			var type = properties[i].PropertyType;
			var column = table.Columns.Add(properties[i].Name, Nullable.GetUnderlyingType(type) ?? type);
			column.Caption = propertyMappings[i].DisplayName ?? properties[i].Name;
		}

		foreach (var item in items)
			table.Rows.Add(properties.Select(property => property.GetValue(item) ?? DBNull.Value).ToArray());

		return table;
	}
}
