/*
 * Singleton tenant that is also its own tenant info. IsNeutral is true and Tenant returns the
 * instance itself. The private constructor creates its one read-only data context.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{	[System.Diagnostics.DebuggerDisplay("{DisplayName}")]
	internal sealed class NeutralTenant : ITenant, ITenantInfo
	{	//	These values cannot be changed.
		private const String stringIdentifier = "<neutral>";
		/// <summary>
		/// Int64.MinValue is below every other long identifier.
		/// </summary>
		private const long numericalIdentifier = Int64.MinValue;

		/// <summary>
		/// The only instance, because the constructor is private.
		/// </summary>
		internal static NeutralTenant Instance { get; } = new();

		//	Hide default ctor.
		private NeutralTenant() { this.ReadOnlyContext = new ReadOnlyDataContext(this); }

		public String DisplayName => stringIdentifier;
		String ITenant.StringIdentifier => stringIdentifier;
		long ITenant.NumericalIdentifier => numericalIdentifier;

		bool ITenantInfo.IsNeutral => true;
		public ReadOnlyDataContext ReadOnlyContext { get; }

		ITenant ITenantInfo.Tenant => this;
	}
}
