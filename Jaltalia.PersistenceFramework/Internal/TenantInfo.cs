/*
 * Wraps a tenant as tenant info that is not neutral, with a read-only data context bound to this
 * wrapper.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{	internal sealed class TenantInfo : ITenantInfo
	{	internal TenantInfo(ITenant tenant)
		{	this.Tenant = Check.Argument(tenant);
			// Runs after Tenant is assigned, so the context gets a wrapper that already holds its
			// tenant.
			this.ReadOnlyContext = new ReadOnlyDataContext(this);
		}

		public bool IsNeutral => false;

		public ReadOnlyDataContext ReadOnlyContext { get; }

		public ITenant Tenant { get; }

		/// <summary>
		/// Shows the wrapped tenant's display name.
		/// </summary>
		public sealed override String ToString()
		{	return this.Tenant.DisplayName;
		}
	}
}
