/*
 * Typed collection of Cdc provider elements, with no members beyond its base.
 */
namespace Jaltalia.Configuration.DataAccessServer
{
    public sealed class CdcProviderConfigurationElementCollection : JaltaliaConfigurationElementCollection<CdcProviderConfigurationElement>
    {
    }
}
