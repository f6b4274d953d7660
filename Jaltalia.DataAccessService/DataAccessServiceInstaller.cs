/*
 * Marks the generic service installer, typed by this service's configuration section, for
 * installer tools.
 */
using System.ComponentModel;
using Jaltalia.ServiceProcess;

namespace Jaltalia.DataAccessService
{
    [RunInstaller(true)]
    public sealed class DataAccessServiceInstaller : JaltaliaServiceInstallerBase<DataAccessServiceConfigurationSection>
    {
    }
}
