using System;

namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the interface for all definitions of a tenant.</summary>
	/// <summary>
	/// A tenant is identified by string and by number; both must be unique.
	/// </summary>
	public interface ITenant
	{	/// <summary>Returns a user friendly display name.</summary>
		String DisplayName { get; }

		/// <summary>Returns an unique string identifying the tenant.</summary>
		String StringIdentifier { get; }

		/// <summary>Returns an unique (ideally incrementing) number identifying the tenant within its scope (locking etc.).</summary>
		long NumericalIdentifier { get; }
	}
}
