using Jaltalia.Configuration;

namespace Jaltalia.ServiceProcess
{
    public abstract partial class JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection> : JaltaliaConfigurationSectionBase<TConfigSection>
        where TConfigSection : JaltaliaWindowsServiceConfigurationSectionBase<TConfigSection>, new()
    {
    }
}
