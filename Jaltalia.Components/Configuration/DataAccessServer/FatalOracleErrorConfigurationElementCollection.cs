using System.Linq;
using System.Threading;

namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// Collection of <see cref="FatalOracleErrorConfigurationElement" />.
	/// </summary>
	public sealed class FatalOracleErrorConfigurationElementCollection : JaltaliaConfigurationElementCollection<FatalOracleErrorConfigurationElement>
	{
		/// <summary>
		/// Check if <paramref name="errorNumber" /> is within the <see cref="FatalOracleErrorConfigurationElement" /> collection.
		/// </summary>
		public bool IsFatalError(int errorNumber)
		{
			// The number list is built on first use; if two threads race, the first stored list
			// wins and the other is dropped.
			if (fatalErrors == null)
			{
				// Numbers are taken once, so later changes to the collection are not seen.
				var fe = this.Select(error => error.Number).ToList();
				Interlocked.CompareExchange(ref fatalErrors, fe, null);
			}
			return fatalErrors.Contains(errorNumber);
		}

		private System.Collections.Generic.IList<int> fatalErrors;
	}
}
