using System;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.Data
{
	/// <summary>
	///	Provides data for the <see cref="QueryObjectsTracer.OnQueryObjectsTrace"/> event.
	/// </summary>
	public sealed class QueryObjectsTraceEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the number of traced calls.
		/// </summary>
		public int Count { get; internal set; }

		/// <summary>
		/// Gets the accumulated duration of the traced calls.
		/// </summary>
		public TimeSpan Duration { get; internal set; }

		/// <summary>
		/// Gets the application specific call context.
		/// </summary>
		public string CallContext { get; internal set; }

		/// <summary>
		/// Gets the identifier of the queried table.
		/// </summary>
		public TableIdentifier TableIdentifier { get; internal set; } = TableIdentifier.Empty;

		/// <summary>
		/// Gets the key values of the first traced call.
		/// </summary>
		public string FirstKey { get; internal set; } = string.Empty;

		/// <summary>
		/// Gets the call stack captured when the count threshold was reached.
		/// </summary>
		public string CallStack { get; internal set; } = string.Empty;
	}
}
