using System.Collections.Generic;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal
{	/// <summary>Describes the class that is responsible for the management of the rows contained in a data table.</summary>
	public abstract class RowManager
	{	private static readonly ThreadLocal<HashSet<RowManager>> refreshPending = new(() => []);
		private static readonly ThreadLocal<HashSet<IContextAwareController>> notifiedRefreshedDataArrived = new(() => []);

		internal static HashSet<RowManager> RefreshPending =>
			refreshPending.Value!;

		internal static HashSet<IContextAwareController> NotifiedRefreshedDataArrived =>
			notifiedRefreshedDataArrived.Value!;

		/// <summary>
		/// Per-thread counter; each thread starts at zero.
		/// </summary>
		internal static ThreadLocal<int> RefreshDelay { get; } = new();

		//	Hide default ctor.
		protected RowManager() { }
	}
}
