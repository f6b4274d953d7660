/*
 * Reads the interop settings section: the required name of an application initializer type and a
 * flag for sending SMTP mails directly, which is false unless set. Both properties are get-only,
 * so their values come from the configuration file alone.
 */
namespace Jaltalia.Configuration.Interop
{
    using System.Configuration;

    public sealed class InteropConfigurationSection : JaltaliaConfigurationSectionBase<InteropConfigurationSection>
    {
        private const string applicationInitializerType = "applicationInitializerType";

        private const string sendSmtpMailsDirect = "sendSmtpMailsDirect";

        [ConfigurationProperty(InteropConfigurationSection.applicationInitializerType, IsRequired = true)]
        public string ApplicationInitializerType { get { return (string)this[InteropConfigurationSection.applicationInitializerType]; } }

        [ConfigurationProperty(InteropConfigurationSection.sendSmtpMailsDirect, DefaultValue = false)]
        public bool SendSmtpMailsDirect { get { return (bool)this[InteropConfigurationSection.sendSmtpMailsDirect]; } }
    }
}
