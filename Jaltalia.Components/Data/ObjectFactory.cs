using System.Collections.Generic;

namespace Jaltalia.Data
{
	/// <summary>
	///     Creates a data row object from the specified values.
	/// </summary>
	/// <typeparam name="TDataRow">The type of the created data row.</typeparam>
	/// <param name="values">The values of the row, keyed by column name.</param>
	/// <returns>The created data row.</returns>
	public delegate TDataRow ObjectFactory<out TDataRow>(IDictionary<string, string> values);
}
