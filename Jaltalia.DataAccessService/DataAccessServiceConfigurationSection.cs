using Jaltalia.ServiceProcess;

namespace Jaltalia.DataAccessService
{
    /// <summary>
    /// The configuration section "dataAccessService".
    /// </summary>
    public sealed class DataAccessServiceConfigurationSection : JaltaliaWindowsServiceConfigurationSectionBase<DataAccessServiceConfigurationSection>
    {
    }
}
