using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Jaltalia.Configuration.DataAccessServer
{
	/// <summary>
	/// Collection of <see cref="LogonServerConfigurationElement" />. This collection also
	/// provides sorted access to the server, starting with the preferred server set using the
	/// <see cref="Preferred" /> property.
	/// </summary>
	public sealed class LogonServerConfigurationElementCollection : JaltaliaConfigurationElementCollection<LogonServerConfigurationElement>
	{
		/// <summary>
		/// The preferred logon server or null if no preferred logon server is set.
		/// </summary>
		public LogonServerConfigurationElement Preferred
		{
			// Sorted is never empty, so this returns the first server and reads as null only when
			// nothing was set.
			get { return Sorted.FirstOrDefault(); }
			set
			{
				if (Preferred == value)
					return;

				// if there is currently no sorted list, there is no need to reorder the collection
				if (sorted != null)
				{
					lock (syncRoot)
					{
						// Only a server already in the list is moved to the front; an unknown
						// value is ignored.
						if (sorted.Remove(value))
							sorted.Insert(0, value);
					}
				}
			}
		}

		/// <summary>
		/// Access to the <see cref="LogonServerConfigurationElement" /> defined in this element
		/// collection, ordered by preferred value.
		/// </summary>
		public IEnumerable<LogonServerConfigurationElement> Sorted
		{
			get
			{
				// The lock covers both the first creation and the reorder in Preferred.
				lock (syncRoot)
				{
					if (sorted == null)
					{
						var ls = new List<LogonServerConfigurationElement>(this);
						if (ls.Count == 0)
							throw new ConfigurationErrorsException(JaltaliaErrors.NoLogonServersConfigured);
						sorted = ls;
					}
					// A copy of the list is returned, so later reorders do not change what callers
					// that hold it enumerate.
					return sorted.ToList();
				}
			}
		}

		private List<LogonServerConfigurationElement> sorted;
		private readonly object syncRoot = new object();
	}
}
