using Jaltalia.Workflow;

using System;
using System.Globalization;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Workflow
{
    /// <summary>
    /// A default <see cref="ICamundaTenantProvider"/> implementation that by default uses the <see cref="TenantManager.Current"/>
    /// alongside the provided <paramref name="domainName"/> to create the tenant string. The decoding of the tenant assumes that
    /// the tenant was created by this implementation, thus it expects that the tenant string is in the form of
    /// <code>$"{domain}.{tenant.NumericalIdentifier}"</code>
    /// </summary>
    public sealed class DefaultCamundaTenantProvider : ICamundaTenantProvider
    {
        private readonly string domainName;

        /// <summary>
        /// Creates a new instance of <see cref="DefaultCamundaTenantProvider"/> using the provided part of the tenant string
        /// </summary>
        /// <param name="domainName">The first section of the tenant string</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="domainName"/> is <see langword="null"/> or empty</exception>
        public DefaultCamundaTenantProvider(string domainName)
        {
            // An empty string is rejected like null, so generated tenant strings always begin with
            // a domain section.
            this.domainName = String.IsNullOrEmpty(domainName) ? throw new ArgumentNullException(nameof(domainName)) : domainName;
        }

        /// <inheritdoc />
        public long? DecodeTenant(string tenant)
        {
            // Only the text after the last dot is parsed. For "sales.42" this gives 42. An empty
            // last part, as in "sales.", gives null. A non-numeric last part makes Convert throw.
            var id = tenant?.Split('.').Last();
            return String.IsNullOrEmpty(id) ? (long?)null : Convert.ToInt64(id, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc />
        public string GetTenant(string processId) => $"{domainName}.{TenantManager.Current.NumericalIdentifier}";
    }
}
