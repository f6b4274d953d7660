using System;

namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the interface for all classes helping client applications to manage tenants.</summary>
	/// <summary>
	/// The host application implements this to govern tenant switching.
	/// </summary>
	public interface ITenantHelper
	{	/// <summary>Returns wether the supplied tenant may be set as <see cref="ITenantInfo.Tenant">current tenant</see>.</summary>
		/// <param name="newTenant">The tenant to be set as current tenant.</param>
		/// <returns>True when changing to the supplied tenant shall be allowed; otherwise false.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="newTenant"/> is null.</exception>
		bool CurrentTenantChanging(ITenant newTenant);

		/// <summary>Notifiction that <see cref="ITenantInfo.Tenant">current tenant</see> has changed.</summary>
		void CurrentTenantChanged();

		/// <summary>Returns a tenant for the tenant identifier.</summary>
		/// <param name="identifier">The identifier for which to returns the tenant.</param>
		/// <returns>The correct tenant for the supplied identifier if it exists; otherwise null.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="identifier"/> is null.</exception>
		ITenant? GetTenant(string? identifier);

		/// <summary>Returns a tenant for the tenant identifier.</summary>
		/// <param name="identifier">The identifier for which to returns the tenant.</param>
		/// <returns>The correct tenant for the supplied identifier if it exists; otherwise null.</returns>
		ITenant? GetTenant(long identifier);

		/// <summary>Resets the helper to its initial state.</summary>
		void Reset();
	}
}
