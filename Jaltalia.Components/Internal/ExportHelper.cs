/*
 * Builds the row property wrappers for a table by passing null as the second argument to the
 * two-argument overload.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

using Jaltalia.Mapping;

namespace Jaltalia.Internal
{
	public static partial class ExportHelper
	{
		internal static IList<IPropertyWrapper<DataRow>> CreateDataTableWrappers(DataTable table)
		{
			return CreateDataTableWrappers(table, null);
		}
	}
}
